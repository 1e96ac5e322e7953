using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using TeltaNo.BrowserOperator;

namespace Example
{
    /// <summary>
    /// Hosts a WebBrowser in a form, loads the address given as the first argument and prints each
    /// new address with the page's HTML.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var form = new Form { Text = "TeltaNo example", Width = 1024, Height = 768 };
            var browser = new WebBrowser { Dock = DockStyle.Fill };
            form.Controls.Add(browser);
            var browserOperator = new WebBrowserOperator(browser);
            browserOperator.UrlChanged += (sender, e) =>
            {
                Console.WriteLine(e.Url);
                // InvokeJSScriptAsync blocks its caller until the UI thread has run the script, so
                // the page is read off the UI thread.
                Task.Run(async () => Console.WriteLine(await browserOperator.GetHtmlAsync()));
            };
            form.Load += (sender, e) => browserOperator.Load(args.Length > 0 ? args[0] : "about:blank");
            Application.Run(form);
        }
    }
}
