using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;

namespace Requests
{
    /// <summary>
    /// 网络请求参数
    /// </summary>
    internal class RequestBuilder : Messaging.IRequestSpec
    {
        /// <summary>
        /// http请求时是否允许自动重定向
        /// </summary>
        private bool allowAutoRedirect = false;

        /// <summary>
        /// http请求报文内容
        /// </summary>
        private HttpContent content;

        /// <summary>
        /// 获取或设置cookie
        /// </summary>
        public string Cookie { get; set; }

        /// <summary>
        /// 每次请求的header参数
        /// </summary>
        private readonly Dictionary<string, string> headers;

        /// <summary>
        /// http请求方法
        /// </summary>
        private HttpMethod method = HttpMethod.Get;

        /// <summary>
        /// http请求的代理
        /// </summary>
        private IWebProxy proxy;

        /// <summary>
        /// 超时的时间
        /// </summary>
        private Nullable<int> timeout;

        /// <summary>
        /// http请求发送器
        /// </summary>
        private Networking.Core.IHttpSender sender;

        /// <summary>
        /// http客户端作用域
        /// </summary>
        private Scoping.IHttpClientScope scope;

        /// <summary>
        /// http请求的地址
        /// </summary>
        private Uri requestUri;

        /// <summary>
        /// 允许自动重定向
        /// </summary>
        public bool GetAllowAutoRedirect()
        {
            return this.allowAutoRedirect;
        }

        /// <summary>
        /// 允许自动重定向
        /// </summary>
        /// <param name="value"></param>
        public void SetAllowAutoRedirect(bool value)
        {
            this.allowAutoRedirect = value;
        }

        /// <summary>
        /// http请求的参数与内容
        /// </summary>
        public HttpContent GetContent()
        {
            return this.content;
        }

        /// <summary>
        /// http请求的参数与内容
        /// </summary>
        /// <param name="request"></param>
        public void SetContent(HttpContent request)
        {
            this.content = request;
        }

        /// <summary>
        /// http请求的Header参数
        /// </summary>
        public Dictionary<string, string> GetHeaders()
        {
            return this.headers;
        }

        /// <summary>
        /// http请求方法
        /// </summary>
        public HttpMethod GetMethod()
        {
            return this.method;
        }

        /// <summary>
        /// http请求方法
        /// </summary>
        /// <param name="method"></param>
        public void SetMethod(HttpMethod method)
        {
            this.method = method;
        }

        /// <summary>
        /// 使用的代理
        /// </summary>
        public IWebProxy GetProxy()
        {
            return this.proxy;
        }

        /// <summary>
        /// 使用的代理
        /// </summary>
        /// <param name="value"></param>
        public void SetProxy(IWebProxy value)
        {
            this.proxy = value;
        }

        /// <summary>
        /// 超时的时间
        /// </summary>
        public Nullable<int> GetTimeout()
        {
            return this.timeout;
        }

        /// <summary>
        /// 超时的时间
        /// </summary>
        /// <param name="value"></param>
        public void SetTimeout(Nullable<int> value)
        {
            this.timeout = value;
        }

        /// <summary>
        /// http请求发送器
        /// </summary>
        public Networking.Core.IHttpSender GetSender()
        {
            return this.sender;
        }

        /// <summary>
        /// http请求发送器
        /// </summary>
        /// <param name="option"></param>
        public void SetSender(Networking.Core.IHttpSender option)
        {
            this.sender = option;
        }

        /// <summary>
        /// http客户端作用域
        /// </summary>
        public Scoping.IHttpClientScope GetScope()
        {
            return this.scope;
        }

        /// <summary>
        /// http客户端作用域
        /// </summary>
        /// <param name="option"></param>
        public void SetScope(Scoping.IHttpClientScope option)
        {
            this.scope = option;
        }

        /// <summary>
        /// http请求的地址
        /// </summary>
        public Uri GetRequestUri()
        {
            return this.requestUri;
        }

        /// <summary>
        /// http请求的地址
        /// </summary>
        /// <param name="url"></param>
        private void SetRequestUri(Uri url)
        {
            this.requestUri = url;
        }

        /// <summary>
        /// 请求的构造函数
        /// </summary>
        public RequestBuilder()
        {
            // The header map is never null and GetHeaders hands out this same instance, so callers
            // add headers to it directly.
            this.headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// 请求的构造函数
        /// </summary>
        /// <param name="url">请求的目标地址</param>
        public RequestBuilder(Uri url)
        {
            this.headers = new Dictionary<string, string>();
            // This is the only place the address is set, so a builder made with the parameterless
            // constructor has no address and its host cannot be read when a sender is picked.
            this.SetRequestUri(url ?? throw new ArgumentNullException(nameof(url)));
        }

        /// <summary>
        /// 创建请求消息
        /// </summary>
        public HttpRequestMessage ToRequestMessage()
        {
            // Content may be null, which sends the request with no body.
            HttpRequestMessage message = new HttpRequestMessage(this.GetMethod(), this.GetRequestUri())
            {
                Content = this.GetContent()
            };

            if (this.GetHeaders().Count > 0)
            {
                foreach (KeyValuePair<string, string> current in this.GetHeaders())
                {
                    // Removing first makes each entry replace an existing value rather than add a
                    // second one. Headers are added without format checks, and one the request
                    // header set refuses is dropped without an error.
                    message.Headers.Remove(current.Key);
                    message.Headers.TryAddWithoutValidation(current.Key, current.Value);
                }
            }

            // The cookie is applied after the header map, so it overrides a Cookie entry there. A
            // null or empty cookie leaves any Cookie header from the map in place.
            if (string.IsNullOrEmpty(this.Cookie) == false)
            {
                message.Headers.Remove("Cookie");
                message.Headers.TryAddWithoutValidation("Cookie", this.Cookie);
            }

            return message;
        }
    }
}
