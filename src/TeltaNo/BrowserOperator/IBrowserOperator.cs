using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TeltaNo.BrowserOperator
{
    /// <summary>
    /// 一个提供浏览器操作的接口
    /// </summary>
    public interface IBrowserOperator
    {
        /// <summary>
        /// 浏览器加载完成，url发生变化后触发
        /// </summary>
        event EventHandler<BrowserUrlChangedEventArgs> UrlChanged;

        /// <summary>
        /// 浏览器的高度（像素）
        /// </summary>
        int BrowserHeight { get; }

        /// <summary>
        /// 浏览器的宽度（像素）
        /// </summary>
        int BrowserWidth { get; }

        /// <summary>
        /// Gives you the windows handle for the browser object
        /// </summary>
        IntPtr GetBrowserPtr();

        /// <summary>
        /// 浏览器navigate，清除所有Cookie
        /// </summary>
        Task ClearCookieAsync();

        /// <summary>
        /// 浏览器navigate，获取所有Cookie
        /// </summary>
        Task<List<Cookie>> GetAllCookieAsync();

        /// <summary>
        /// 浏览器navigate，返回当前domain、path的Cookie
        /// </summary>
        Task<string> GetCookieAsync(string domain = null, string path = null);

        /// <summary>
        /// 获取当前页面Html
        /// </summary>
        Task<string> GetHtmlAsync();

        /// <summary>
        /// 返回HtmlElement的位置（注意需要做偏移修正：HtmlElementWindowLocationFix）
        /// </summary>
        Task<Point> GetLocaltionByClassNameAsync(string className);

        /// <summary>
        /// 返回HtmlElement的位置（注意需要做偏移修正：HtmlElementWindowLocationFix）
        /// </summary>
        Task<Point> GetLocaltionByIdAsync(string htmlId);

        /// <summary>
        /// 按className获取对象属性值
        /// </summary>
        Task<string> GetPropertyByClassNameAsync(string className, string propName);

        /// <summary>
        /// 按Id获取对象属性值
        /// </summary>
        Task<string> GetPropertyByIdAsync(string id, string propName);

        /// <summary>
        /// 返回HtmlElement的大小（宽、高）
        /// </summary>
        Task<Size> GetSizeByIdAsync(string htmlId);
        /// <summary>
        /// 返回HtmlElement的大小（宽、高）
        /// </summary>
        Task<Size> GetSizeByClassNameAsync(string className);

        /// <summary>
        /// 浏览器navigate，返回指定Cookie的详细信息
        /// </summary>
        Task<List<Object>> GetSpecialFullCookieAsync(string domain = null, string path = null);

        /// <summary>
        /// 转换HtmlElement的position为窗口包含该元素的相应位置
        /// </summary>
        Point HtmlElementWindowLocationFix(Point point);

        /// <summary>
        /// 在浏览器的线程中调用一个JS方法（等待调用方法的返回）
        /// </summary>
        Task<JavascriptRunResult> InvokeJSScriptAsync(string methodName, params object[] args);

        /// <summary>
        /// 浏览器开始加载url
        /// </summary>
        void Load(string url);

        /// <summary>
        /// 把当前浏览器指定Domain的Cookie全部替换为指定Cookie
        /// </summary>
        void SetCookie(string cookie, string domain);

        /// <summary>
        /// 把浏览器的原有Cookie替换为指定Cookies
        /// </summary>
        void SetCookie(List<Cookie> cookies);

        /// <summary>
        /// 按className设置对象属性值
        /// </summary>
        Task<bool> SetPropertyByClassNameAsync(string className, string propName, string value);

        /// <summary>
        /// 按Id设置对象属性值
        /// </summary>
        Task<bool> SetPropertyByIdAsync(string id, string propName, string value);

        /// <summary>
        /// 按className设置对象value属性（一般用于input、textarea元素）
        /// </summary>
        Task<bool> SetValueByClassNameAsync(string className, string value);
        /// <summary>
        /// 按Id设置对象value属性（一般用于input、textarea元素）
        /// </summary>
        Task<bool> SetValueByIdAsync(string htmlId, string value);
        
        /// <summary>
        /// 尝试升级浏览器（替换当前运行目录中的浏览器）
        /// </summary>
        Task<bool> TryUpdateBrowserAsync(BrowserDetail detail);
    }
}
