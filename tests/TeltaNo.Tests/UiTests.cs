using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ControlTools;
using TeltaNo.BrowserOperator;
using Xunit;

namespace TeltaNo.Tests
{
    /// <summary>
    /// Each test runs its own form on a UI thread; they stay in one class so only one runs at a
    /// time.
    /// </summary>
    public class UiTests
    {
        [Fact]
        public void InvokeFromAnotherThreadRunsOnTheControlsThread()
        {
            using (var ui = new UiThread(() => new Form()))
            {
                var ran = 0;
                ui.Form.InvokeOnUi(() => ran = Thread.CurrentThread.ManagedThreadId);
                Assert.Equal(ui.ThreadId, ran);

                ran = 0;
                ui.Form.InvokeSafely(() => ran = Thread.CurrentThread.ManagedThreadId);
                Assert.Equal(ui.ThreadId, ran);

                ran = 0;
                ui.Form.InvokeOnUiContainer(() => ran = Thread.CurrentThread.ManagedThreadId);
                Assert.Equal(ui.ThreadId, ran);

                using (var queued = new ManualResetEventSlim())
                {
                    ui.Form.BeginInvokeOnUi(() => { ran = Thread.CurrentThread.ManagedThreadId; queued.Set(); });
                    Assert.True(queued.Wait(10000));
                    Assert.Equal(ui.ThreadId, ran);
                }

                // Called from the UI thread itself, the queued action still runs on that thread.
                foreach (var begin in new Action<Control, Action>[] { ControlExtensions.BeginInvokeOnUi, ControlExtensions.BeginInvokeSafely })
                {
                    using (var queued = new ManualResetEventSlim())
                    {
                        ran = 0;
                        ui.Form.InvokeOnUi(() => begin(ui.Form, () => { ran = Thread.CurrentThread.ManagedThreadId; queued.Set(); }));
                        Assert.True(queued.Wait(10000));
                        Assert.Equal(ui.ThreadId, ran);
                    }
                }
            }
        }

        [Fact]
        public void SafeInvokeSwallowsErrorsAndSkipsADisposedControl()
        {
            using (var ui = new UiThread(() => new Form()))
            {
                ui.Form.InvokeSafely(() => throw new InvalidOperationException());
                ui.Form.InvokeSafelyContainer(() => throw new InvalidOperationException());
                Assert.ThrowsAny<Exception>(() => ui.Form.InvokeOnUi(() => throw new InvalidOperationException()));
                ((Control)null).InvokeSafely(() => throw new InvalidOperationException());

                var button = new Button();
                ui.Form.InvokeOnUi(() =>
                {
                    ui.Form.Controls.Add(button);
                    button.Dispose();
                });
                var ran = false;
                button.InvokeSafely(() => ran = true);
                button.BeginInvokeSafely(() => ran = true);
                ui.Form.InvokeOnUi(() => { });
                Assert.False(ran);
            }
        }

        [Fact]
        public async Task BrowserOperatorWithoutAnEngine()
        {
            WebBrowser browser = null;
            Func<Form> build = () =>
            {
                var form = new Form();
                browser = new WebBrowser { Dock = DockStyle.Fill };
                form.Controls.Add(browser);
                return form;
            };
            using (var ui = new UiThread(build))
            {
                IBrowserOperator browserOperator = new WebBrowserOperator(browser);

                // The script call blocks until the UI thread has run it, so it is made off that thread.
                var result = await Task.Run(() => browserOperator.InvokeJSScriptAsync("f", "1"));
                Assert.True(result.Success);
                Assert.Null(result.Result);
                Assert.Null(await Task.Run(() => browserOperator.GetHtmlAsync()));
                Assert.Equal(Size.Empty, await Task.Run(() => browserOperator.GetSizeByIdAsync("id")));
                Assert.Equal(Size.Empty, await Task.Run(() => browserOperator.GetSizeByClassNameAsync("cls")));
                Assert.Equal(Point.Empty, await Task.Run(() => browserOperator.GetLocaltionByIdAsync("id")));
                Assert.Equal(Point.Empty, await Task.Run(() => browserOperator.GetLocaltionByClassNameAsync("cls")));
                Assert.Equal(string.Empty, await Task.Run(() => browserOperator.GetPropertyByIdAsync("id", "value")));
                Assert.False(await Task.Run(() => browserOperator.SetValueByIdAsync("id", "it's")));

                Assert.Equal(new Point(3, 4), browserOperator.HtmlElementWindowLocationFix(new Point(3, 4)));
                Assert.Equal(browser.Width, browserOperator.BrowserWidth);
                Assert.False(await browserOperator.TryUpdateBrowserAsync(new BrowserDetail()));
                await Assert.ThrowsAsync<NotSupportedException>(() => browserOperator.GetAllCookieAsync());
            }
        }
    }
}
