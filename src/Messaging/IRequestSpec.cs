/*
 * Describes one HTTP request through get/set pairs for redirect, content, method, proxy, timeout,
 * sender and scope, plus cookie text and a header dictionary. ToRequestMessage turns the whole
 * description into an HttpRequestMessage, and the sender and scope links tie each request to what
 * sends it.
 */
using Scoping;
using Networking.Core;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Messaging
{
    internal interface IRequestSpec
    {
        Boolean GetAllowAutoRedirect();
        void SetAllowAutoRedirect(Boolean value);

        HttpContent GetContent();
        void SetContent(HttpContent value);

        String Cookie { get; set; }

        Dictionary<String, String> GetHeaders();

        HttpMethod GetMethod();
        void SetMethod(HttpMethod value);
        
        IWebProxy GetProxy();
        void SetProxy(IWebProxy value);
        Nullable<int> GetTimeout();
        void SetTimeout(Nullable<int> value);
        IHttpSender GetSender();
        void SetSender(IHttpSender value);
        IHttpClientScope GetScope();
        void SetScope(IHttpClientScope value);
        Uri GetRequestUri();

        HttpRequestMessage ToRequestMessage();
    }
}
