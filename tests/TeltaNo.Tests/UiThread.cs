using System;
using System.Threading;
using System.Windows.Forms;

namespace TeltaNo.Tests
{
    /// <summary>
    /// A form with its own message loop on a separate STA thread, as a WinForms program runs.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private readonly Thread thread;

        public UiThread(Func<Form> build)
        {
            using (var shown = new ManualResetEventSlim())
            {
                thread = new Thread(() =>
                {
                    Form = build();
                    Form.Shown += (s, e) => shown.Set();
                    Application.Run(Form);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                if (!shown.Wait(20000))
                {
                    throw new TimeoutException("The form did not show.");
                }
            }
        }

        public Form Form { get; private set; }

        public int ThreadId => thread.ManagedThreadId;

        public void Dispose()
        {
            Form.BeginInvoke(new Action(Form.Close));
            thread.Join(20000);
        }
    }
}
