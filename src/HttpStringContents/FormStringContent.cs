using System.Net.Http;
using System.Net.Http.Headers;

namespace HttpStringContents
{
    /// <summary>
    /// A JSON content.
    /// </summary>
    internal class FormStringContent : StringContent
    {
        /// <summary>
        /// Gets media type for JSON data.
        /// </summary>
        public static readonly string JsonMediaType = "application/json";

        public FormStringContent(string text) : base(text, System.Text.Encoding.UTF8, JsonMediaType)
        {
        }
    }
}
