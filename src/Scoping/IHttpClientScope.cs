/*
 * A disposable scope that hands out an IHttpSender for each request and can be cleared.
 */
using System;
using Networking.Core;
using Messaging;

namespace Scoping
{
    internal interface IHttpClientScope : IDisposable
    {
        void Clear();
        IHttpSender CreateSender(IRequestSpec request);
    }
}
