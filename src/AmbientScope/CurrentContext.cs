/*
 * Keeps one static HTTP client scope, starting as a handler cache, and one shared header set;
 * replacing the scope disposes the old one.
 */
using System;

namespace AmbientScope
{
    internal static class CurrentContext
    {
        private static Scoping.IHttpClientScope scope = new Defaults.HandlerCache();
        private static readonly Headers.HeaderSet headers = new Headers.HeaderSet();

        public static Headers.HeaderSet GetDefaultHeaders()
        {
            return headers;
        }

        public static Scoping.IHttpClientScope GetCurrentScope()
        {
            return scope;
        }

        public static void SetCurrentScope(Scoping.IHttpClientScope o)
        {
            if (o == null) throw new NullReferenceException("value");
            // Returning early on the same instance stops the current scope from being disposed
            // while it is still in use.
            if (o == scope) return;
            Scoping.IHttpClientScope previous = scope;
            scope = o;
            previous.Dispose();
        }
    }
}
