using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AmbientScope;
using Requests;
using Xunit;

namespace TeltaNo.Tests
{
    public class HttpRequestTests
    {
        [Fact]
        public async Task SendsMethodBodyHeadersAndCookie()
        {
            using (var server = new LoopbackServer())
            {
                var request = new RequestBuilder(new Uri(server.Prefix + "echo"));
                request.SetMethod(HttpMethod.Post);
                request.SetContent(new StringContent("body"));
                request.GetHeaders()["X-Test"] = "1";
                request.Cookie = "a=1";
                var answer = server.AnswerOnce(c => c.Response.StatusCode = 201);

                var response = await CurrentContext.GetCurrentScope().CreateSender(request).SendAsync(request);

                var seen = await answer;
                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                Assert.Equal("POST", seen.Method);
                Assert.Equal("body", seen.Body);
                Assert.Equal("1", seen.Headers["X-Test"]);
                Assert.Equal("a=1", seen.Headers["Cookie"]);
            }
        }
    }
}
