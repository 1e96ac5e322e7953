using System;
using System.Net.Http;

namespace Responses
{
    /// <summary>
    /// http请求响应的状态类
    /// </summary>
    internal class HttpResultBase
    {
        /// <summary>
        /// 异常
        /// </summary>
        public Exception error;

        /// <summary>
        /// http请求响应的报文消息
        /// </summary>
        public HttpResponseMessage response;

        /// <summary>
        /// 请求返回的字符串报文内容
        /// </summary>
        public string content = null;

        /// <summary>
        /// 报文请求是否成功
        /// </summary>
        public bool IsSuccess()
        {
            // This is false when there is no response, such as after a failed send, and true only
            // for a success status code.
            return this.response != null && this.response.IsSuccessStatusCode;
        }

        /// <summary>
        /// 返回原始消息字符串内容
        /// </summary>
        public string ReadContent()
        {
            // This reads from the response message and does not use the content field.
            return TeltaNo.ExtendMethod.HttpContentExtensions.ReadContentStringAsync(this.response).GetAwaiter().GetResult();
        }
    }
}
