/*
 * Keeps HTTP senders shared by all threads in four concurrent dictionaries, split by whether
 * auto-redirect is allowed and keyed by the proxy object when a request has one or by the URI host
 * otherwise. CreateSender picks the dictionary from the request spec, returns a cached sender on a
 * hit, and on a miss builds one under a lock on that dictionary and stores it. Clear empties all
 * four dictionaries and disposes what they held, leaving the cache usable afterwards. Dispose sets
 * the four fields to null before disposing the senders, so the dictionaries are gone once it has
 * run.
 */
using System;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Defaults
{
    /// <summary>
    /// 线程安全的，共享于所有线程的http请求处理器池
    /// 每个代理服务器使用一个 http请求处理类实例，直连时每个主机使用一个
    /// </summary>
    internal class HandlerCache : Scoping.IHttpClientScope, IDisposable
    {
        /// <summary>
        /// 共享的请求客户端字典，按代理服务器缓存，允许自动重定向
        /// </summary>
        private ConcurrentDictionary<System.Net.IWebProxy, Networking.Core.IHttpSender> redirectProxyClients = new ConcurrentDictionary<System.Net.IWebProxy, Networking.Core.IHttpSender>();

        /// <summary>
        /// 共享的请求客户端字典，按主机缓存，允许自动重定向
        /// </summary>
        private ConcurrentDictionary<string, Networking.Core.IHttpSender> redirectHostClients = new ConcurrentDictionary<string, Networking.Core.IHttpSender>();

        /// <summary>
        /// 共享的请求客户端字典，按代理服务器缓存，不允许自动重定向
        /// </summary>
        private ConcurrentDictionary<System.Net.IWebProxy, Networking.Core.IHttpSender> plainProxyClients = new ConcurrentDictionary<System.Net.IWebProxy, Networking.Core.IHttpSender>();

        /// <summary>
        /// 共享的请求客户端字典，按主机缓存，不允许自动重定向
        /// </summary>
        private ConcurrentDictionary<string, Networking.Core.IHttpSender> plainHostClients = new ConcurrentDictionary<string, Networking.Core.IHttpSender>();

        /// <summary>
        /// 清除所有池中的请求客户端
        /// </summary>
        public void Clear()
        {
            // ConcurrentDictionary.Values returns a snapshot, so taking it before the Clear calls
            // below keeps the removed senders reachable for disposal.
            var pool1 = this.redirectProxyClients.Values;
            var pool2 = this.redirectHostClients.Values;
            var pool3 = this.plainProxyClients.Values;
            var pool4 = this.plainHostClients.Values;

            // Emptying the dictionaries before disposing means a lookup made after this point
            // builds a new sender rather than finding one that is about to be disposed.
            this.redirectProxyClients.Clear();
            this.redirectHostClients.Clear();
            this.plainProxyClients.Clear();
            this.plainHostClients.Clear();

            this.DisposeAll(pool1);
            this.DisposeAll(pool2);
            this.DisposeAll(pool3);
            this.DisposeAll(pool4);
        }

        /// <summary>
        /// 释放所有池
        /// </summary>
        public void Dispose()
        {
            var pool1 = this.redirectProxyClients;
            var pool2 = this.redirectHostClients;
            var pool3 = this.plainProxyClients;
            var pool4 = this.plainHostClients;

            // All four fields are nulled together below, so checking one is enough; a second
            // Dispose call returns here without disposing anything twice.
            if (pool1 == null)
            {
                return;
            }

            // Fields are nulled before the senders are disposed, which is what makes a repeated
            // Dispose stop at the null check above.
            this.redirectProxyClients = null;
            this.redirectHostClients = null;
            this.plainProxyClients = null;
            this.plainHostClients = null;

            this.DisposeAll(pool1.Values);
            this.DisposeAll(pool2.Values);
            this.DisposeAll(pool3.Values);
            this.DisposeAll(pool4.Values);
        }

        /// <summary>
        /// 获取一个http请求处理器，可通过代理服务器发出请求
        /// </summary>
        public Networking.Core.IHttpSender CreateSender(Messaging.IRequestSpec o)
        {
            Networking.Core.IHttpSender client = null;
            string host = o.GetRequestUri().Host;

            if (o.GetAllowAutoRedirect() == true)
            {
                if (o.GetProxy() == null)
                {
                    // Double-checked lookup: the lock-free TryGetValue serves the common hit, and
                    // on a miss the lock plus second TryGetValue make two threads that miss
                    // together create only one sender.
                    if (this.redirectHostClients.TryGetValue(host, out client) == false)
                    {
                        lock (this.redirectHostClients)
                        {
                            if (this.redirectHostClients.TryGetValue(host, out client) == false)
                            {
                                // Direct-connection senders use the boolean constructor, with true
                                // in the redirect branch and false in the plain branch.
                                client = new Networking.Http.HttpRequestSender(true);
                                this.redirectHostClients.AddOrUpdate(host, client, (string existingKey, Networking.Core.IHttpSender oldValue) =>
                                {
                                    oldValue.Dispose();
                                    return client;
                                });
                            }
                        }
                    }
                }
                else
                {
                    // The proxy instance itself is the key, so unless the proxy type overrides
                    // equality, two separate proxy objects with the same address get separate
                    // senders.
                    System.Net.IWebProxy key = o.GetProxy();
                    if (this.redirectProxyClients.TryGetValue(key, out client) == false)
                    {
                        lock (this.redirectProxyClients)
                        {
                            if (this.redirectProxyClients.TryGetValue(key, out client) == false)
                            {
                                // The handler gets UseProxy and Proxy set before the sender is
                                // built from it, so every request through this sender goes via
                                // this proxy.
                                var handler = Networking.Http.HttpRequestSender.CreateRedirectHandler();
                                handler.UseProxy = true;
                                handler.Proxy = o.GetProxy();
                                client = new Networking.Http.HttpRequestSender(handler);
                                this.redirectProxyClients.AddOrUpdate(key, client, (System.Net.IWebProxy existingKey, Networking.Core.IHttpSender oldValue) =>
                                {
                                    oldValue.Dispose();
                                    return client;
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                // Same lookup-then-lock pattern as the redirect branch, over the two no-redirect
                // dictionaries.
                if (o.GetProxy() == null)
                {
                    if (this.plainHostClients.TryGetValue(host, out client) == false)
                    {
                        lock (this.plainHostClients)
                        {
                            if (this.plainHostClients.TryGetValue(host, out client) == false)
                            {
                                client = new Networking.Http.HttpRequestSender(false);
                                this.plainHostClients.AddOrUpdate(host, client, (string existingKey, Networking.Core.IHttpSender oldValue) =>
                                {
                                    oldValue.Dispose();
                                    return client;
                                });
                            }
                        }
                    }
                }
                else
                {
                    System.Net.IWebProxy key = o.GetProxy();
                    if (this.plainProxyClients.TryGetValue(key, out client) == false)
                    {
                        lock (this.plainProxyClients)
                        {
                            if (this.plainProxyClients.TryGetValue(key, out client) == false)
                            {
                                // The no-redirect proxy path builds its handler with
                                // CreatePlainHandler instead of CreateRedirectHandler and
                                // otherwise matches the redirect proxy path.
                                var handler = Networking.Http.HttpRequestSender.CreatePlainHandler();
                                handler.UseProxy = true;
                                handler.Proxy = o.GetProxy();
                                client = new Networking.Http.HttpRequestSender(handler);
                                this.plainProxyClients.AddOrUpdate(key, client, (System.Net.IWebProxy existingKey, Networking.Core.IHttpSender oldValue) =>
                                {
                                    oldValue.Dispose();
                                    return client;
                                });
                            }
                        }
                    }
                }
            }

            // client holds either the value found by TryGetValue or the sender just stored, so
            // callers share it with every other request that has the same key.
            return client;
        }

        /// <summary>
        /// 释放一组可释放对象
        /// </summary>
        private void DisposeAll(IEnumerable<Networking.Core.IHttpSender> senders)
        {
            // Walks the collection it is given and disposes each sender in turn; Clear and Dispose
            // pass it the Values snapshots taken before the dictionaries were emptied or dropped.
            foreach (var client in senders)
            {
                client.Dispose();
            }
        }
    }
}
