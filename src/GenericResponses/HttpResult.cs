using System;
using System.Net.Http;

namespace GenericResponses
{
    /// <summary>
    /// http请求响应的状态类
    /// </summary>
    /// <typeparam name="TContent">响应内容类型</typeparam>
    internal class HttpResult<TContent> : Responses.HttpResultBase
    {
        /// <summary>
        /// 响应回的内容会保存在这里
        /// </summary>
        public TContent responseData;

        /// <summary>
        /// 构造函数
        /// </summary>
        public HttpResult()
        {
            
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">http响应的报文消息</param>
        /// <param name="content">响应的报文内容</param>
        /// <param name="e">请求发生的异常，可为null</param>
        public HttpResult(HttpResponseMessage message, TContent content, Exception e)
        {
            // No argument is checked. A failed request can pass a null message with its exception,
            // which makes IsSuccess false.
            this.response = message;
            this.responseData = content;
            this.error = e;
        }
    }
}
