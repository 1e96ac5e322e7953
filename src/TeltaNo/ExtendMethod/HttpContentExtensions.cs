/*
 * Extension methods that turn an HTTP request task, or a response that has already arrived, into
 * bytes, text, a typed value deserialized with Json.NET, or a JObject. Each task-based reader
 * comes in two forms. The plain form awaits the request, reads the body and lets any exception
 * propagate. The Result form fills an HttpResult with the response, the raw text and the parsed
 * data, and stores any exception in its error field instead of throwing. One helper also joins the
 * values of a single response header into one string.
 */
using global::Newtonsoft.Json;
using global::Newtonsoft.Json.Linq;
using global::System;
using global::System.Collections.Generic;
using global::System.Net.Http;
using global::System.Runtime.CompilerServices;
using global::System.Text;
using global::System.Threading.Tasks;
using global::GenericResponses;
using global::LicenseValidation;

namespace TeltaNo.ExtendMethod
{
    internal static class HttpContentExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<byte[]> ReadTaskBytesAsync(this Task<HttpResponseMessage> requestTask)
        {
            // Awaits the request first and then reads the whole body into memory.
            // ConfigureAwait(false) on both awaits keeps the continuations off the caller's
            // synchronization context.
            return await (await requestTask.ConfigureAwait(false)).Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<HttpResult<byte[]>> ReadTaskBytesResultAsync(this Task<HttpResponseMessage> requestTask)
        {
            HttpResult<byte[]> result = new HttpResult<byte[]>();
            try
            {
                // response is assigned before the body is read, so if reading fails the caller
                // still gets the response, with error set and responseData left unassigned.
                result.response = await requestTask.ConfigureAwait(false);
                result.responseData = await result.response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result.error = ex;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<T> ReadTaskValueAsync<T>(this Task<HttpResponseMessage> requestTask)
        {
            // Delegates to ReadContentValueAsync, so an empty body yields default(T) here too,
            // while invalid JSON throws to the caller.
            return await (await requestTask.ConfigureAwait(false)).ReadContentValueAsync<T>().ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<HttpResult<T>> ReadTaskValueResultAsync<T>(this Task<HttpResponseMessage> requestTask)
        {
            HttpResult<T> result = new HttpResult<T>();
            try
            {
                result.response = await requestTask.ConfigureAwait(false);
                string text = await result.response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // content keeps the raw text even when deserialization then fails, so the failing
                // body can be inspected next to error.
                result.content = text;
                // An empty body skips deserialization and leaves responseData unassigned with
                // error unset. A body of only whitespace still reaches the parser.
                if (!string.IsNullOrEmpty(text))
                {
                    result.responseData = JsonConvert.DeserializeObject<T>(text);
                }
            }
            catch (Exception ex)
            {
                result.error = ex;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<JObject> ReadTaskJsonAsync(this Task<HttpResponseMessage> requestTask)
        {
            return await (await requestTask.ConfigureAwait(false)).ReadContentJsonAsync().ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<HttpResult<JObject>> ReadTaskJsonResultAsync(this Task<HttpResponseMessage> requestTask)
        {
            HttpResult<JObject> result = new HttpResult<JObject>();
            try
            {
                result.response = await requestTask.ConfigureAwait(false);
                string text = await result.response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result.content = text;
                if (!string.IsNullOrEmpty(text))
                {
                    // JObject.Parse throws when the body is a JSON array or a bare value, and that
                    // exception is stored in error.
                    result.responseData = JObject.Parse(text);
                }
            }
            catch (Exception ex)
            {
                result.error = ex;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<string> ReadTaskStringAsync(this Task<HttpResponseMessage> requestTask)
        {
            return await (await requestTask.ConfigureAwait(false)).Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<HttpResult<string>> ReadTaskStringResultAsync(this Task<HttpResponseMessage> requestTask)
        {
            HttpResult<string> result = new HttpResult<string>();
            try
            {
                result.response = await requestTask.ConfigureAwait(false);
                // Both fields get the same string, so on success responseData and content always
                // match.
                result.responseData = result.content = await result.response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result.error = ex;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetResponseCookies(this HttpResponseMessage responseMessage)
        {
            // Returns an empty string, never null, when the response has no header with the name
            // given by LicenseChecker.LookupString(330).
            if (!responseMessage.Headers.TryGetValues(LicenseChecker.LookupString(330), out IEnumerable<string> values))
            {
                return string.Empty;
            }
            // A header that appears several times comes back as one string, with its values joined
            // by the separator from LicenseChecker.LookupString(354).
            return string.Join(LicenseChecker.LookupString(354), values);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<byte[]> ReadContentBytesAsync(this HttpResponseMessage responseMessage)
        {
            return await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<T> ReadContentValueAsync<T>(this HttpResponseMessage responseMessage)
        {
            string text = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!string.IsNullOrEmpty(text))
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            // An empty body gives default(T), which is null for reference types and 0 for int. For
            // int, an empty body and a body of "0" therefore both return 0.
            return default(T);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<JObject> ReadContentJsonAsync(this HttpResponseMessage responseMessage)
        {
            string text = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!string.IsNullOrEmpty(text))
            {
                return JObject.Parse(text);
            }
            // Callers must check for null, which is what an empty body returns here.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<string> ReadContentStringAsync(this HttpResponseMessage responseMessage)
        {
            // Returns the body text as it is, with no check for empty content and no parsing.
            return await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}
