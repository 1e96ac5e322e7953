using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AmbientScope;
using LicenseValidation;
using Networking.Http;
using Requests;
using Xunit;

namespace TeltaNo.Tests
{
    /// <summary>
    /// Every test here sends through the shared scope, so they stay in one class and run in turn.
    /// </summary>
    public class HttpRequestTests
    {
        private static Task<HttpResponseMessage> Send(RequestBuilder request)
        {
            return CurrentContext.GetCurrentScope().CreateSender(request).SendAsync(request);
        }

        [Fact]
        public async Task SendsMethodBodyHeadersCookieAndDefaultHeaders()
        {
            var defaults = CurrentContext.GetDefaultHeaders();
            defaults.Accept = "text/plain";
            defaults.SetAcceptLanguage("zh-CN");
            defaults.SetUserAgent("agent/1");
            // Senders take the default headers when they are built, so the cached ones go first.
            CurrentContext.GetCurrentScope().Clear();
            try
            {
                using (var server = new LoopbackServer())
                {
                    var request = new RequestBuilder(new Uri(server.Prefix + "echo"));
                    request.SetMethod(HttpMethod.Post);
                    request.SetContent(new StringContent("body"));
                    request.GetHeaders()["X-Test"] = "1";
                    request.GetHeaders()["Cookie"] = "from=map";
                    request.Cookie = "a=1";
                    var answer = server.AnswerOnce(c => c.Response.StatusCode = 201);

                    var response = await Send(request);

                    var seen = await answer;
                    Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                    Assert.Equal("POST", seen.Method);
                    Assert.Equal("body", seen.Body);
                    Assert.Equal("1", seen.Headers["X-Test"]);
                    Assert.Equal("a=1", seen.Headers["Cookie"]);
                    Assert.Equal("text/plain", seen.Headers[LicenseChecker.LookupString(732)]);
                    Assert.Equal("zh-CN", seen.Headers[LicenseChecker.LookupString(748)]);
                    Assert.Equal("agent/1", seen.Headers[LicenseChecker.LookupString(378)]);
                }
            }
            finally
            {
                defaults.Accept = null;
                defaults.SetAcceptLanguage(null);
                defaults.SetUserAgent(null);
                CurrentContext.GetCurrentScope().Clear();
            }
        }

        [Fact]
        public async Task RedirectPoolFollowsARedirectAndThePlainPoolDoesNot()
        {
            using (var server = new LoopbackServer())
            {
                Action<HttpListenerContext> redirect = c =>
                {
                    c.Response.StatusCode = 302;
                    c.Response.RedirectLocation = server.Prefix + "target";
                };

                var plain = new RequestBuilder(new Uri(server.Prefix + "from"));
                var first = server.AnswerOnce(redirect);
                Assert.Equal(HttpStatusCode.Found, (await Send(plain)).StatusCode);
                await first;

                var following = new RequestBuilder(new Uri(server.Prefix + "from"));
                following.SetAllowAutoRedirect(true);
                var answers = server.AnswerOnce(redirect).ContinueWith(_ => server.AnswerOnce(c => { })).Unwrap();
                Assert.Equal(HttpStatusCode.OK, (await Send(following)).StatusCode);
                Assert.Equal("/target", (await answers).Path);
            }
        }

        [Fact]
        public async Task TimeoutCancelsASlowAnswer()
        {
            using (var server = new LoopbackServer())
            using (var release = new ManualResetEventSlim())
            {
                var request = new RequestBuilder(new Uri(server.Prefix + "slow"));
                request.SetTimeout(50);
                var answer = server.AnswerOnce(c => release.Wait(5000));

                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Send(request));
                release.Set();
                await answer;
            }
        }

        [Fact]
        public void PlainPoolKeepsCookiesOnceTheContainerIsSet()
        {
            // The shared handler takes the container only before its first request, so this runs
            // in a domain of its own, left loaded until the run ends.
            var domain = AppDomain.CreateDomain("cookies", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(SendTwiceWithTheContainer);
            Assert.Equal("kept=1", domain.GetData("cookie"));
        }

        private static void SendTwiceWithTheContainer()
        {
            HttpRequestSender.InitializeCookieContainer();
            using (var server = new LoopbackServer())
            {
                var first = server.AnswerOnce(c => c.Response.Headers.Add("Set-Cookie", "kept=1"));
                Send(new RequestBuilder(new Uri(server.Prefix))).Wait();
                first.Wait();
                var second = server.AnswerOnce(c => { });
                Send(new RequestBuilder(new Uri(server.Prefix))).Wait();
                AppDomain.CurrentDomain.SetData("cookie", second.Result.Headers["Cookie"]);
            }
        }

        [Fact]
        public void SendersArePooledByHostAndByProxy()
        {
            var scope = CurrentContext.GetCurrentScope();
            var plain = new RequestBuilder(new Uri("http://127.0.0.1:1/a"));
            var samePlain = new RequestBuilder(new Uri("http://127.0.0.1:2/b"));
            var redirect = new RequestBuilder(new Uri("http://127.0.0.1:1/a"));
            redirect.SetAllowAutoRedirect(true);
            var proxy = new WebProxy("http://127.0.0.1:3/");
            var proxied = new RequestBuilder(new Uri("http://127.0.0.1:1/a"));
            proxied.SetProxy(proxy);
            var sameProxy = new RequestBuilder(new Uri("http://localhost:1/a"));
            sameProxy.SetProxy(proxy);

            Assert.Same(scope.CreateSender(plain), scope.CreateSender(samePlain));
            Assert.NotSame(scope.CreateSender(plain), scope.CreateSender(redirect));
            Assert.Same(scope.CreateSender(proxied), scope.CreateSender(sameProxy));
            Assert.NotSame(scope.CreateSender(plain), scope.CreateSender(proxied));
        }
    }
}
