using System;
using System.Web;
using System.Windows.Forms;

namespace TeltaNo
{
    /// <summary>
    /// Describes a browser build for TryUpdateBrowserAsync.
    /// </summary>
    public class BrowserDetail
    {
    }

    public class BrowserUrlChangedEventArgs : EventArgs
    {
        public string Url { get; set; }
    }


    /// <summary>
    /// Until set, Success is false and Message and Result are null.
    /// </summary>
    public class JavascriptRunResult
    {
        public string Message { get; set; }
        public object Result { get; set; }
        public bool Success { get; set; }
    }
}
