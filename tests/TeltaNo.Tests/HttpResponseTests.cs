using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using FormEncoding;
using HttpStringContents;
using LicenseValidation;
using TeltaNo.ExtendMethod;
using Xunit;

namespace TeltaNo.Tests
{
    public class HttpResponseTests
    {
        private static Task<HttpResponseMessage> Answer(string body, HttpStatusCode status = HttpStatusCode.OK)
        {
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
        }

        [Fact]
        public async Task ResultFormsFillTheResult()
        {
            var text = await Answer("plain").ReadTaskStringResultAsync();
            Assert.True(text.IsSuccess());
            Assert.Equal("plain", text.content);
            Assert.Equal("plain", text.responseData);
            Assert.Equal("plain", text.ReadContent());

            var json = await Answer("{\"a\":1}").ReadTaskJsonResultAsync();
            Assert.Equal(1, (int)json.responseData["a"]);
            Assert.Null(json.error);

            var value = await Answer("[1,2]").ReadTaskValueResultAsync<int[]>();
            Assert.Equal(new[] { 1, 2 }, value.responseData);

            var bytes = await Answer("ab").ReadTaskBytesResultAsync();
            Assert.Equal(new byte[] { 97, 98 }, bytes.responseData);
        }

        [Fact]
        public async Task BodyThatIsNotJsonKeepsTheTextAndSetsTheError()
        {
            var json = await Answer("not json", HttpStatusCode.NotFound).ReadTaskJsonResultAsync();
            Assert.False(json.IsSuccess());
            Assert.Equal("not json", json.content);
            Assert.Null(json.responseData);
            Assert.NotNull(json.error);

            var value = await Answer("not json").ReadTaskValueResultAsync<int[]>();
            Assert.Equal("not json", value.content);
            Assert.NotNull(value.error);
        }

        [Fact]
        public async Task FailedSendSetsTheErrorWithNoResponse()
        {
            var failed = Task.FromException<HttpResponseMessage>(new HttpRequestException("down"));

            var result = await failed.ReadTaskStringResultAsync();

            Assert.Null(result.response);
            Assert.False(result.IsSuccess());
            Assert.IsType<HttpRequestException>(result.error);
        }

        [Fact]
        public void GetResponseCookiesJoinsEveryCookieHeader()
        {
            var name = LicenseChecker.LookupString(330);
            var response = new HttpResponseMessage();
            Assert.Equal(string.Empty, response.GetResponseCookies());

            response.Headers.TryAddWithoutValidation(name, "a=1");
            response.Headers.TryAddWithoutValidation(name, "b=2");

            Assert.Equal("a=1" + LicenseChecker.LookupString(354) + "b=2", response.GetResponseCookies());
        }

        [Fact]
        public async Task PlainFormsReadTheBodyAndAnEmptyBodyGivesDefaults()
        {
            Assert.Equal("x", await Answer("x").ReadTaskStringAsync());
            Assert.Equal(2, (int)(await Answer("{\"b\":2}").ReadTaskJsonAsync())["b"]);
            Assert.Equal(7, await Answer("7").ReadTaskValueAsync<int>());
            Assert.Null(await (await Answer("")).ReadContentJsonAsync());
            Assert.Equal(0, await (await Answer("")).ReadContentValueAsync<int>());
        }

        [Fact]
        public async Task ObjectFormContentEncodesPropertiesOrTakesAString()
        {
            var form = new ObjectFormContent(new { a = "x y", b = (string)null, c = "&=" });
            Assert.Equal(ObjectFormContent.FormMediaType, form.Headers.ContentType.MediaType);
            Assert.Equal("a=x+y&b=&c=%26%3D", await form.ReadAsStringAsync());

            Assert.Equal("q=1+2", await new ObjectFormContent("q=1%202").ReadAsStringAsync());
            Assert.Equal(string.Empty, await new ObjectFormContent(null).ReadAsStringAsync());
        }

        [Fact]
        public async Task FormStringContentSendsJson()
        {
            var json = new FormStringContent("{\"a\":1}");

            Assert.Equal(FormStringContent.JsonMediaType, json.Headers.ContentType.MediaType);
            Assert.Equal("{\"a\":1}", await json.ReadAsStringAsync());
        }
    }
}
