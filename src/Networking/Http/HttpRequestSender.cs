/*
 * Sends HTTP requests described by request specs through a wrapped HttpClient, with an optional
 * per-request timeout. Two process-wide handlers, one following redirects and one not, are built
 * once in the static constructor and shared by every sender that does not bring its own handler or
 * client. Clients built on these shared handlers do not own them, so disposing a sender leaves
 * them usable by others. The SendAsync overloads all funnel into the four-argument version.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Net.Http.Headers;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Networking.Http
{
    class HttpRequestSender : Networking.Core.IHttpSender, IDisposable
    {
        /// <summary>
        /// Shared by all instances; created once and never disposed by a sender.
        /// </summary>
        public static readonly HttpClientHandler RedirectHandler;
        public static readonly HttpClientHandler PlainHandler;
        private readonly HttpClient client;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static HttpRequestSender()
        {
            RedirectHandler = CreateRedirectHandler();
            PlainHandler = CreatePlainHandler();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpRequestSender(HttpClient client)
        {
            // A client passed in is used as is: no default headers are added, and Dispose will
            // dispose it.
            this.client = client ?? throw new ArgumentNullException(LicenseValidation.LicenseChecker.LookupString(708));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpRequestSender(HttpClientHandler handler)
        {
            // A supplied handler is owned and disposed with the client; with null, the shared
            // RedirectHandler is used and left undisposed.
            client = new HttpClient(handler ?? RedirectHandler, handler != null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpRequestSender() : this(false)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpRequestSender(bool allowAutoRedirect)
        {
            if (allowAutoRedirect)
            {
                client = new HttpClient(RedirectHandler, false);
            }
            else
            {
                client = new HttpClient(PlainHandler, false);
            }

            // Only this constructor applies the ambient default headers; the other constructors
            // leave the client's headers untouched.
            var o = AmbientScope.CurrentContext.GetDefaultHeaders();

            HttpRequestHeaders h = client.DefaultRequestHeaders;
            SetHeader(h, LicenseValidation.LicenseChecker.LookupString(732), o.Accept);
            SetHeader(h, LicenseValidation.LicenseChecker.LookupString(748), o.GetAcceptLanguage());
            SetHeader(h, LicenseValidation.LicenseChecker.LookupString(378), o.GetUserAgent());
        }

        #region IDisposable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            client.Dispose();
        }
        #endregion

        #region HttpClient
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<HttpResponseMessage> SendAsync(Messaging.IRequestSpec request)
        {
            return await SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None).ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<HttpResponseMessage> SendAsync(Messaging.IRequestSpec request, CancellationToken token)
        {
            return await SendAsync(request, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<HttpResponseMessage> SendAsync(Messaging.IRequestSpec request, HttpCompletionOption completionOption)
        {
            return await SendAsync(request, completionOption, CancellationToken.None).ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<HttpResponseMessage> SendAsync(Messaging.IRequestSpec request, HttpCompletionOption completionOption, CancellationToken token)
        {
            // With a timeout, a linked source cancels when either the caller's token fires or the
            // timeout elapses, whichever comes first.
            var timeout = request.GetTimeout();
            if (timeout != null)
            {
                using (var source = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    source.CancelAfter(timeout.Value);
                    // The await stays inside the using block, so the linked source is disposed
                    // only after the send completes.
                    return await client.SendAsync(request.ToRequestMessage(), completionOption, source.Token).ConfigureAwait(false);
                }
            }

            // ToRequestMessage is called on every send, so each call sends the message the spec
            // builds at that point.
            return await client.SendAsync(request.ToRequestMessage(), completionOption, token).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Only PlainHandler gets a cookie container; RedirectHandler keeps UseCookies off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeCookieContainer()
        {
            // HttpClientHandler rejects property changes once it has started sending, so this must
            // run before any request goes through PlainHandler. The handler is built with cookies
            // off, so they are turned on here for the container to be used.
            PlainHandler.CookieContainer = new CookieContainer();
            PlainHandler.UseCookies = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HttpClientHandler CreateRedirectHandler()
        {
            // Starts from the plain configuration, so it shares its decompression and cookie
            // settings, and differs only in following redirects, up to 20 hops.
            var handler = CreatePlainHandler();
            handler.AllowAutoRedirect = true;
            handler.MaxAutomaticRedirections = 20;
            return handler;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HttpClientHandler CreatePlainHandler()
        {
            return new HttpClientHandler
            {
                UseCookies = false,
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetHeader(HttpRequestHeaders o, string name, string value)
        {
            // A null or empty value is skipped, leaving any existing header of that name in place.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Removing first makes the call replace rather than append: setting "a" and then "b"
            // leaves only "b". The value is added without format validation.
            o.Remove(name);
            o.TryAddWithoutValidation(name, value);
        }
    }
}
