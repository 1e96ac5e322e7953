/*
 * Declares a disposable sender that takes an IRequestSpec rather than an HttpRequestMessage and
 * returns the response asynchronously. The overloads add a cancellation token, an
 * HttpCompletionOption, or both.
 */
using Messaging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Networking.Core
{
    internal interface IHttpSender : IDisposable
    {
        Task<HttpResponseMessage> SendAsync(IRequestSpec request);
        Task<HttpResponseMessage> SendAsync(IRequestSpec request, CancellationToken cancellationToken);
        Task<HttpResponseMessage> SendAsync(IRequestSpec request, HttpCompletionOption completionOption);
        Task<HttpResponseMessage> SendAsync(IRequestSpec request, HttpCompletionOption completionOption, CancellationToken cancellationToken);
    }
}
