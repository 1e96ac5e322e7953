/*
 * Drives a Windows Forms WebBrowser control behind IBrowserOperator. Element lookups and writes
 * are built as JavaScript text, run through InvokeJSScriptAsync on the control's UI thread, and
 * the returned strings are parsed into Point, Size, bool or string values. Cookies are read and
 * written through IniFile and CookieHelper under keys built from prefixed domain and path strings,
 * while ClearCookieAsync expires the page's own document cookies. Navigation events of the control
 * are re-raised as UrlChanged carrying the absolute URL. Most tasks here are already complete when
 * returned, because the work runs synchronously before the method returns.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using CookieTools;
using IniFiles;
using WindowSearch;

namespace TeltaNo.BrowserOperator
{
    public class WebBrowserOperator : IBrowserOperator
    {
        /// <summary>
        /// Raised from NavigatedHandle with Browser as the sender, so handlers receive the
        /// WebBrowser control rather than this operator.
        /// </summary>
        public event EventHandler<BrowserUrlChangedEventArgs> UrlChanged;

        public WebBrowserOperator(WebBrowser browser) {
            _browser = browser;
            // The class offers no way to detach NavigatedHandle, so the control keeps this
            // operator reachable for as long as the control itself lives.
            browser.Navigated += NavigatedHandle;
        }

        #region Properties
        private readonly WebBrowser _browser;
        public WebBrowser Browser => _browser;
        public int BrowserHeight => Browser.Height;
        public int BrowserWidth => Browser.Width;
        #endregion
        /// <summary>
        /// Prefixes script text with "TMALL"; the class-name lookups and setters use it, while the
        /// Id-based methods pass their script text unprefixed.
        /// </summary>
        private static string WrapperMethod(string o) {
            return "TMALL" + o;
        }

        /// <summary>
        /// Backslashes are doubled first so the backslashes added afterwards for quotes and line
        /// breaks are not doubled again; the result fits inside a single-quoted JavaScript literal.
        /// Example: it's becomes it\'s. Null in gives null out, which string.Format then renders as
        /// empty.
        /// </summary>
        private static string EscapeScriptString(string o) {
            return o?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Parses the "x,y" text returned by the location scripts. Null or empty text gives (0,0).
        /// Because the exception is swallowed after X is set, "12,abc" or "12" gives (12,0), and
        /// "120,45" gives (120,45).
        /// </summary>
        private static Point GetPointFrom(string o) {
            var r = new Point();
            if (!string.IsNullOrEmpty(o)) {
                try {
                    var ary = o.Split(',');
                    r.X = int.Parse(ary[0]);
                    r.Y = int.Parse(ary[1]);
                }
                catch {
                }
            }

            return r;
        }

        private void NavigatedHandle(object o, WebBrowserNavigatedEventArgs x) {
            // AbsoluteUri gives the full escaped URL string of the completed navigation.
            UrlChanged?.Invoke(Browser, new BrowserUrlChangedEventArgs { Url = x.Url.AbsoluteUri });
        }

        /// <summary>
        /// A boxed bool is returned directly, and a string is parsed case-insensitively by
        /// bool.TryParse. A failed script run leaves Result null, so it yields false, as does any
        /// other type or text.
        /// </summary>
        private bool GetBoolIfSuccess(JavascriptRunResult o) {
            if (o == null) {
                return false;
            }

            if (o.Result is bool b) { return b;
            }

            return bool.TryParse(o.Result as string, out var r) ? r : false;
        }

        /// <summary>
        /// Expects exactly two space-separated numbers, as in "120 30". A fractional part such as
        /// "120.5" is cut off, as parseInt does for the locations; text that is no number becomes 0.
        /// </summary>
        private Size GetSizeFrom(string o) {
            if (!string.IsNullOrEmpty(o)) {
                // The size scripts join width and height with one space; an empty string from a
                // missing element, or any other number of parts, falls through to a zero size.
                var ary = o.Split(' ');
                if (ary.Length == 2) {
                    // The invariant culture keeps "120.5" parsing with a dot as the decimal
                    // separator whatever the machine locale is.
                    return new Size(double.TryParse(ary[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? (int)x : 0,
                        double.TryParse(ary[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y) ? (int)y : 0);
                }
            }

            return new Size(0, 0);
        }

        public Task ClearCookieAsync() {
            // Rewriting each cookie with an expiry one day in the past, in the RFC1123 "R" format,
            // makes the browser drop it. Only cookies that document.cookie exposes for the current
            // page are affected.
            var expires = DateTime.UtcNow.AddDays(-1).ToString("R", CultureInfo.InvariantCulture);
            foreach (var cookie in CookieHelper.ParseCookies(_browser.Document.Cookie)) {
                _browser.Document.Cookie = $"{cookie.Key}={cookie.Value}; expires={expires}";
            }
            return Task.CompletedTask;
        }

        public Task<List<Cookie>> GetAllCookieAsync() {
            // Always throws, so callers must obtain cookies from this operator through
            // GetCookieAsync or GetSpecialFullCookieAsync.
            throw new NotSupportedException($"{nameof(GetAllCookieAsync)} Not be supported in {typeof(WebBrowserOperator)}");
        }

        public IntPtr GetBrowserPtr() {
            var ptr = IntPtr.Zero; 
            
            // Invoke blocks until the delegate has run, so ptr is set before the window search
            // below reads it.
            _ = _browser.Invoke(new Action(() =>
            {
                // 此句一定要放到 UIThread 里面，不然拿到句柄是错误的
                ptr = FindRootHandle(_browser);
            }));
            
            // Searches the windows beneath the top-level handle for the given class name;
            // FirstOrDefault yields IntPtr.Zero when none matches.
            return WindowFinder.FindWindowsMatching(ptr, IntPtr.Zero, null, "BROWSER_WINDOW_CLASS").FirstOrDefault();
        }

        public Task<string> GetCookieAsync(string domain = null, string path = null) {
            // Domain loses its leading and trailing dots and path its leading slashes; a null
            // domain or path adds nothing. Example: ".a.com" and "/x" give prefix + "a.com" +
            // separator + "x".
            return Task.FromResult(IniFile.ReadCookies("COOKIE_URL_PREFIX" + domain?.Trim('.') + "COOKIE_URL_SEPARATOR" + path?.TrimStart('/')));
        }

        public async Task<string> GetHtmlAsync() {
            // The script text is the single argument passed to the named page function; a failed
            // run leaves Result null, so this returns null.
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", "document.documentElement.outerHTML.toString();").ConfigureAwait(false);
            return r.Result as string;
        }

        public async Task<Point> GetLocaltionByClassNameAsync(string className) {
            // The script returns the centre of the first matching element's bounding rectangle in
            // viewport coordinates, truncated by parseInt. Example: x=10 and width=101 give
            // 10+50.5=60.5, reported as 60. No match returns '', which GetPointFrom turns into
            // (0,0).
            var m = WrapperMethod(string.Format(CultureInfo.CurrentCulture,
               @"
                                                function TMAL(cls) {{
                                                     var m = document.getElementsByClassName(cls);
                                                     if (m.length) {{
                                                                var rect = m[0].getBoundingClientRect();
                                                                return parseInt(rect.x + (rect.width / 2), 10) + ',' + parseInt(rect.y + (rect.height / 2), 10);
                                                     }} 
                                                    return '';
                                                }} 
                                                return TMAL('{0}');",
              className));
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", m).ConfigureAwait(false);
            return GetPointFrom(r.Result as string);
        }
        public async Task<Point> GetLocaltionByIdAsync(string htmlId) {
            // Same centre calculation as the class-name lookup, but on the element found by id and
            // without the TMALL prefix.
            var m = string.Format(CultureInfo.CurrentCulture,
               @"
                                                function f(s) {{
                                                     var m = document.getElementById(s) ;
                                                     if(m) {{
                                                                var rect = m.getBoundingClientRect();
                                                                return parseInt(rect.x + (rect.width/2),10) + ',' + parseInt(rect.y + (rect.height/2),10);
                                                     }} return '';
                                                }} return f('{0}');",
               htmlId);
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", m).ConfigureAwait(false);
            return GetPointFrom(r.Result as string);
        }

        public async Task<string> GetPropertyByClassNameAsync(string className, string propName) {
            // Only the first matching element is read. A property value that does not arrive as a
            // .NET string, such as a number or boolean, casts to null and is returned as empty, as
            // is a failed run.
            var s = WrapperMethod(string.Format(CultureInfo.CurrentCulture, @"
                                                function f() {{
                                                     var m = document.getElementsByClassName('{0}');
                                                     return m.length ? m[0].{1} : '';
                                                }} return f();
                                                ",
                className, propName));
            var o = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", s).ConfigureAwait(false);
            return o.Result as string ?? string.Empty;
        }

        public async Task<string> GetPropertyByIdAsync(string id, string propName) {
            var s = string.Format(CultureInfo.CurrentCulture, @"
                                                function f() {{
                                                     var m = document.getElementById('{0}');
                                                     return m?m.{1}:'';
                                                }} return f();
                                                ",
                id, propName);
            var o = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", s).ConfigureAwait(false);
            return o.Result as string ?? string.Empty;
        }

        public async Task<Size> GetSizeByClassNameAsync(string className) {
            // Same element choice as GetLocaltionByClassNameAsync. Width and height are sent
            // unrounded and truncated later by GetSizeFrom.
            var m = string.Format(CultureInfo.CurrentCulture,
               @"
                                                function TMAL(cls) {{
                                                     var m = document.getElementsByClassName(cls);
                                                     if (m.length) {{
                                                                var rect = m[0].getBoundingClientRect();
                                                                return rect.width+ ' ' +  rect.height
                                                     }} 
                                                    return '';
                                                }} 
                                                return TMAL('{0}');",
               className);
            m = WrapperMethod(m);
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", m).ConfigureAwait(false);
            return GetSizeFrom(r.Result as string);
        }

        public async Task<Size> GetSizeByIdAsync(string htmlId) {
            var m = string.Format(CultureInfo.CurrentCulture,
               @"
                                                function f(s) {{
                                                     var m = document.getElementById(s) ;
                                                     if(m) {{
                                                                var rect = m.getBoundingClientRect();
                                                                return rect.width+ ' ' +  rect.height
                                                     }} return '';
                                                }} return f('{0}');",
               htmlId);
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", m).ConfigureAwait(false);
            return GetSizeFrom(r.Result as string);
        }

        public async Task<List<object>> GetSpecialFullCookieAsync(string domain = null, string path = null) {
            var r = new List<object>();
            // Reuses GetCookieAsync, so the same key rules apply; each parsed entry is boxed as
            // object.
            var s = await GetCookieAsync(domain, path).ConfigureAwait(false);
            r.AddRange(CookieHelper.ParseCookies(s).ToList().Select(o => (object)o));
            return r;
        }

        public Point HtmlElementWindowLocationFix(Point point) {
            // Returns the point unchanged; the location methods' viewport coordinates pass through
            // with no offset applied.
            return point;
        }

        public Task<JavascriptRunResult> InvokeJSScriptAsync(string methodName, params object[] args) {
            var r = new JavascriptRunResult { Success = true };
            try
            {
                object token = null;
                // BeginInvoke queues the call onto the control's UI thread, and WaitOne blocks the
                // calling thread until it has run, so token is assigned before it is read below.
                _browser.BeginInvoke(new Action(() =>
                {
                    // args are handed to the page function as its arguments; the script methods
                    // here pass the whole script string as the only one.
                    token = _browser.Document.InvokeScript(methodName, args);
                })).AsyncWaitHandle.WaitOne();                
                r.Result = token;
            }
            catch (Exception ex) {
                // Success starts true and turns false, with the exception message kept, only when
                // an exception reaches this catch.
                r.Success = false;
                r.Message = ex.Message;
            }

            return Task.FromResult(r);
        }

        public void Load(string url) {
            // Navigation completes asynchronously; UrlChanged fires later through the Navigated
            // event.
            _browser.Navigate(url);
        }

        public void SetCookie(string cookie, string domain) {
            // Leading dots of the domain are removed; a null domain throws on TrimStart.
            IniFile.WriteCookies("SET_COOKIE_URL_PREFIX" + domain.TrimStart('.'), cookie);

        }

        public void SetCookie(List<Cookie> cookies) {
            foreach (var cookie in cookies) {
                // Only name=value is stored for each cookie; path, expiry and other cookie
                // attributes are dropped.
                SetCookie($"{cookie.Name}={cookie.Value}", cookie.Domain);
            }
        }
        public async Task<bool> SetPropertyByClassNameAsync(string className, string propName, string value) {

            // The escaped value is assigned as a string literal, so even numeric or boolean
            // properties receive a string. True only when an element matched and the script's
            // result reads as true through GetBoolIfSuccess.
            var m = WrapperMethod(string.Format(CultureInfo.CurrentCulture,
                @"
                                                function f() {{
                                                     var m = document.getElementsByClassName('{0}');
                                                     if(m.length) {{
                                                        m[0].{1} = '{2}';
                                                        return true;
                                                     }} return false;
                                                }} return f();
                                                ",
                 className, propName, EscapeScriptString(value)));
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", m).ConfigureAwait(false);
            return GetBoolIfSuccess(r);
        }

        public async Task<bool> SetPropertyByIdAsync(string id, string propName, string value) {
            // Same as the class-name setter but on the element found by id, without the TMALL
            // prefix.
            var s = string.Format(CultureInfo.CurrentCulture,
                @"
                                                function f() {{
                                                     var m = document.getElementById('{0}');
                                                     if(m) {{
                                                               m.{1} = '{2}';
                                                               return true;
                                                     }} return false;
                                                }} return f();
                                                ",
                 id, propName, EscapeScriptString(value));
            var r = await InvokeJSScriptAsync("SCRIPT_METHOD_NAME", s).ConfigureAwait(false);
            return GetBoolIfSuccess(r);
        }

        public async Task<bool> SetValueByClassNameAsync(string className, string value) {
            // Sets the "value" property through the class-name setter, with the same first-match
            // and escaping rules.
            return await SetPropertyByClassNameAsync(className, "value", value).ConfigureAwait(false);

        }

        public async Task<bool> SetValueByIdAsync(string htmlId, string value) {
            // Sets the "value" property through the id setter.
            return await SetPropertyByIdAsync(htmlId, "value", value).ConfigureAwait(false);
            
        }

        public Task<bool> TryUpdateBrowserAsync(BrowserDetail detail) {
            // Always reports false; no update is attempted for this control.
            return Task.FromResult(false);
        }

        internal static IntPtr FindRootHandle(Control o) {
            // Walks the Parent links up to the topmost control and returns its window handle.
            // Reading Handle can create the handle, so this has to run on the thread that owns the
            // control.
            if (o.Parent != null) {
                return FindRootHandle(o.Parent);
            }

            return o.Handle;
        }
    }
}
#pragma warning restore CA1416
