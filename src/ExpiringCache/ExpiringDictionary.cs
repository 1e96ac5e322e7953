using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace ExpiringCache
{
    /// <summary>
    /// 具有缓存过期时间的线程安全的字典，基于ConcurrentDictionary实现，如果不需要缓存过期时间，推荐直接使用ConcurrentDictionary<Key,Value>
    /// </summary>
    /// <typeparam name="Key">键类型</typeparam>
    /// <typeparam name="Value">值类型</typeparam>
    internal class ExpiringDictionary<Key, Value> : IDictionary<Key, Value>, ICollection<KeyValuePair<Key, Value>>, IEnumerable<KeyValuePair<Key, Value>>, IEnumerable, IDisposable
    {
        /// <summary>
        /// 更新线程
        /// </summary>
        private Thread thread;
        /// <summary>
        /// 键值字典
        /// </summary>
        private ConcurrentDictionary<Key, CacheEntry<Value>> dictionary;
        /// <summary>
        /// 是否启用清理数据的线程
        /// </summary>
        private bool cleaning;
        /// <summary>
        /// 清理间隔，单位毫秒
        /// </summary>
        private int cleanupInterval;
        /// <summary>
        /// 默认过期时间，单位毫秒，-1则不过期
        /// </summary>
        private int defaultExpiry;
        /// <summary>
        /// 获取清理间隔
        /// </summary>
        public int GetCleanupInterval()
        {
            return cleanupInterval;
        }
        /// <summary>
        /// 设置清理间隔
        /// </summary>
        public void SetCleanupInterval(int value)
        {
            cleanupInterval = value;
        }
        /// <summary>
        /// 当前字典中共有多少条数据
        /// </summary>
        public int Count
        {
            get
            {
                return dictionary.Count;
            }
        }
        /// <summary>
        /// 获取默认过期时间，单位毫秒，-1则不过期，单个元素的过期时间通过Insert方法设置
        /// </summary>
        public int GetDefaultExpiry()
        {
            return defaultExpiry;
        }
        /// <summary>
        /// 设置默认过期时间，单位毫秒，-1则不过期
        /// </summary>
        public void SetDefaultExpiry(int value)
        {
            defaultExpiry = value;
        }
        /// <summary>
        /// 是否启用清理数据的线程，默认false
        /// </summary>
        public bool GetCleaningEnabled()
        {
            return cleaning;
        }
        /// <summary>
        /// 设置是否启用清理数据的线程，设置成true启动该线程，设置成false关闭该线程
        /// </summary>
        public void SetCleaningEnabled(bool value)
        {
            // The flag is set before the thread starts because the loop in UpdThread reads it
            // immediately and would exit at once if it were still false.
            cleaning = value;
            if (value)
            {
                StartUpdThread();
            }
            else
            {
                StopUpdThread();
            }
        }
        /// <summary>
        /// 是否已释放资源
        /// </summary>
        private bool disposed;
        /// <summary>
        /// 是否只读，恒false
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// 获取所有的键
        /// </summary>
        public ICollection<Key> Keys
        {
            // Includes keys of expired entries that have not yet been removed.
            get { return dictionary.Keys; }
        }
        /// <summary>
        /// 获取所有的值
        /// </summary>
        [Obsolete("此调用可能影响性能，应避免调用")]
        public ICollection<Value> Values
        {
            // Builds an array snapshot, including values of expired entries that have not yet been
            // removed.
            get { return dictionary.Values.Select(k => k.GetValue()).ToArray(); }
        }
        /// <summary>
        /// 读取时返回未过期的值，否则返回默认值；写入时修改已存在键的值
        /// </summary>
        /// <param name="key">键</param>
        public Value this[Key key]
        {
            get
            {
                Value value;
                // The result is default(Value) whether the key is missing, expired or holds null.
                TryGetValue(key, out value);
                return value;
            }
            set
            {
                // Replaces only the value and keeps the existing expiration. The
                // ConcurrentDictionary indexer throws KeyNotFoundException when the key is absent,
                // so this cannot add new keys.
                dictionary[key].SetValue(value);
            }
        }


        /// <summary>
        /// 构造方法
        /// </summary>
        public ExpiringDictionary()
        {
            dictionary = new ConcurrentDictionary<Key, CacheEntry<Value>>();
            // 300000 ms is 5 minutes between cleanup passes.
            cleanupInterval = 300000;
            // 3600000 ms is 1 hour, used by Add, Touch and TouchAll.
            defaultExpiry = 3600000;
        }
        /// <summary>
        /// 添加一个元素
        /// </summary>
        /// <param name="key">要添加的键</param>
        /// <param name="value">要添加的值</param>
        public void Add(Key key, Value value)
        {
            Insert(key, value, GetDefaultExpiry());
        }
        /// <summary>
        /// 添加一个键值对
        /// </summary>
        /// <param name="item">要添加的键值对</param>
        public void Add(KeyValuePair<Key, Value> item)
        {
            Insert(item.Key, item.Value, GetDefaultExpiry());
        }
        /// <summary>
        /// 设置一个带过期时间的元素，如果存在则会修改并重置过期时间
        /// </summary>
        /// <param name="key">要添加的键</param>
        /// <param name="value">要添加的值</param>
        /// <param name="expireMillisecond">过期时间，单位毫秒，-1则不过期</param>
        public void Insert(Key key, Value value, int expireMillisecond)
        {
            // Expiry is measured from this call. Inserting with 5000 at 10:00:00 gives an
            // expiration of 10:00:05.
            CacheEntry<Value> item = new CacheEntry<Value>(value, expireMillisecond);
            // The update factory returns the new entry, so an existing key gets both the new value
            // and a fresh expiration instead of keeping its old one.
            dictionary.AddOrUpdate(key, item, (k, o) =>
            {
                return item;
            });
        }
        /// <summary>
        /// 清理已经过期的数据
        /// </summary>
        public void RemoveExpired()
        {
            if (dictionary.Count > 0)
            {
                // One timestamp is used for the whole pass, so entries are judged against a single
                // instant.
                DateTime now = DateTime.Now;
                // ConcurrentDictionary allows removal while it is being enumerated. Entries added
                // or removed concurrently may or may not be seen in this pass. Only the expired
                // entry itself is removed, not a fresh one inserted under its key meanwhile.
                foreach (var item in dictionary)
                    if (item.Value.GetExpiration() < now)
                        ((ICollection<KeyValuePair<Key, CacheEntry<Value>>>)dictionary).Remove(item);
            }
        }
        /// <summary>
        /// 清除所有数据
        /// </summary>
        public void Clear()
        {
            dictionary.Clear();
        }
        /// <summary>
        /// 是否包含某个键值对，只比较键
        /// </summary>
        /// <param name="item">要检测的键值对</param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<Key, Value> item)
        {
            // Only the key is compared; the pair's value is ignored.
            return ContainsKey(item.Key);
        }
        /// <summary>
        /// 是否包含指定的键
        /// </summary>
        /// <param name="key">键值</param>
        /// <returns>如果包含返回true，否则返回false</returns>
        public bool ContainsKey(Key key)
        {
            // Does not look at expiration. An expired entry that has not yet been read or cleaned
            // still counts as present.
            return dictionary.ContainsKey(key);
        }
        /// <summary>
        /// 判断某个键是否在缓存中并且已经过期
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>如果该键在缓存中存在并且已经过期返回true，否则返回false</returns>
        public bool IsExpired(Key key)
        {
            CacheEntry<Value> item = null;
            if (!dictionary.TryGetValue(key, out item))
                return false;
            // A missing key reports false, the same as a live entry.
            return item.GetExpiration() < DateTime.Now;
        }
        /// <summary>
        /// 拷贝，该方法被设置为Obsolete，调用该方法时编译器会产生错误
        /// </summary>
        /// <param name="array">要拷贝到的数组</param>
        /// <param name="arrayIndex">从数组的哪个位置开始拷贝</param>
        [Obsolete("不支持复制，调用该方法将引发NotSupportedException异常", true)]
        public void CopyTo(KeyValuePair<Key, Value>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 使用默认过期时间更新某个键
        /// </summary>
        /// <param name="key">要刷新的键</param>
        /// <returns></returns>
        public bool Touch(Key key)
        {
            return ExtendExpiry(key, GetDefaultExpiry());
        }
        /// <summary>
        /// 使用指定的过期时间更新某个键
        /// </summary>
        /// <param name="key">要刷新的键</param>
        /// <param name="expireMillisecond">新的过期时间，-1不过期</param>
        /// <returns></returns>
        public bool ExtendExpiry(Key key, int expireMillisecond)
        {
            CacheEntry<Value> item = null;
            if (dictionary.TryGetValue(key, out item))
            {
                // Uses the same -1 convention as the constructor. Any other value counts from now,
                // not from the previous expiration.
                if (expireMillisecond == -1)
                    item.SetExpiration(DateTime.MaxValue);
                else
                    item.SetExpiration(DateTime.Now.AddMilliseconds(expireMillisecond));
                return true;
            }
            return false;
        }
        /// <summary>
        /// 刷新所有的键
        /// </summary>
        public void TouchAll()
        {
            ExtendAll(GetDefaultExpiry());
        }
        /// <summary>
        /// 刷新所有的键
        /// </summary>
        public void ExtendAll(int expireMillisecond)
        {
            // One timestamp is computed for the whole pass, so every entry ends up with exactly
            // the same expiration.
            DateTime expire;
            if (expireMillisecond == -1)
                expire = DateTime.MaxValue;
            else
                expire = DateTime.Now.AddMilliseconds(expireMillisecond);
            foreach (var item in dictionary)
                item.Value.SetExpiration(expire);
        }
        /// <summary>
        /// 方法已过时
        /// </summary>
        /// <returns></returns>
        [Obsolete("此调用可能影响性能，应避免调用")]
        public IEnumerator<KeyValuePair<Key, Value>> GetEnumerator()
        {
            // Copies into a new Dictionary, so later changes do not affect the enumeration.
            // Expired but unremoved entries are included.
            return dictionary.ToDictionary(k => k.Key, k => k.Value.GetValue()).GetEnumerator();
        }
        /// <summary>
        /// 方法已过时
        /// </summary>
        /// <returns></returns>
        [Obsolete("此调用可能影响性能，应避免调用")]
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>
        /// 根据键删除指定的键值对
        /// </summary>
        /// <param name="key">要删除的键</param>
        /// <returns>如果存在且删除成功则返回true，如果不存在或失败返回false</returns>
        public bool Remove(Key key)
        {
            CacheEntry<Value> item;
            return dictionary.TryRemove(key, out item);
        }
        /// <summary>
        /// 根据键删除指定的键值对
        /// </summary>
        /// <param name="item">要删除的键值对</param>
        /// <returns>如果存在且删除成功则返回true，如果不存在或失败返回false</returns>
        public bool Remove(KeyValuePair<Key, Value> item)
        {
            return Remove(item.Key);
        }
        /// <summary>
        /// 尝试根据某个键获取数据
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">获取到的值</param>
        /// <returns>如果获取成功将返回true，否则返回false</returns>
        public bool TryGetValue(Key key, out Value value)
        {
            CacheEntry<Value> i;
            if (dictionary.TryGetValue(key, out i))
            {
                // Expiry is strict here: an entry whose expiration equals the current time is
                // treated as expired.
                if (i.GetExpiration() > DateTime.Now)
                {
                    value = i.GetValue();
                    // A stored null counts as a miss. The method returns false even though the key
                    // is present and unexpired, and the caller gets null.
                    return value == null ? false : true;
                }
                else
                    ((ICollection<KeyValuePair<Key, CacheEntry<Value>>>)dictionary).Remove(new KeyValuePair<Key, CacheEntry<Value>>(key, i));
            }
            value = default(Value);
            return false;
        }
        /// <summary>
        /// 停止更新线程
        /// </summary>
        private void StopUpdThread()
        {
            if (thread != null)
                thread.Abort();
        }
        /// <summary>
        /// 启动更新线程
        /// </summary>
        private void StartUpdThread()
        {
            // Each enable replaces the thread, stopping the one before. IsBackground keeps it from
            // holding the process open at exit.
            StopUpdThread();
            thread = new Thread(UpdThread);
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// 根据键获取其过期时间
        /// </summary>
        /// <param name="key">获取其过期时间</param>
        /// <returns>如果存在返回该键的过期时间，否则返回DateTime.MinValue</returns>
        public DateTime GetExpirationTime(Key key)
        {
            CacheEntry<Value> item;
            if (dictionary.TryGetValue(key, out item))
                return item.GetExpiration();
            // DateTime.MinValue stands for a missing key. A present key never has it, because its
            // expiration is either now plus an offset or MaxValue.
            return DateTime.MinValue;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Setting the flag first makes repeated Dispose calls do nothing and lets the
                // cleanup loop stop at its next check.
                disposed = true;
                Clear();
            }
        }
        /// <summary>
        /// 清理线程
        /// </summary>
        /// <param name="s"></param>
        private void UpdThread(object s)
        {
            // The condition is checked only between sleeps, so without an abort the loop notices
            // disposal or disabling up to one interval late.
            while (!disposed && GetCleaningEnabled())
            {
                try
                {
                    // The interval is reread on every pass, so SetCleanupInterval takes effect
                    // after the current sleep.
                    System.Threading.Thread.Sleep(GetCleanupInterval());
                    RemoveExpired();
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// 内部使用的数据结构
        /// </summary>
        /// <typeparam name="I"></typeparam>
        private class CacheEntry<I>
        {
            /// <summary>
            /// 过期时间
            /// </summary>
            private DateTime Expire;
            /// <summary>
            /// 值
            /// </summary>
            private I Data;
            /// <summary>
            /// 获取过期时间
            /// </summary>
            /// <returns></returns>
            public DateTime GetExpiration()
            {
                return Expire;
            }
            /// <summary>
            /// 设置过期时间
            /// </summary>
            /// <param name="v"></param>
            public void SetExpiration(DateTime v)
            {
                Expire = v;
            }
            /// <summary>
            /// 获取数据
            /// </summary>
            /// <returns></returns>
            public I GetValue()
            {
                return Data;
            }
            /// <summary>
            /// 设置数据
            /// </summary>
            /// <param name="data"></param>
            public void SetValue(I data)
            {
                Data = data;
            }
            /// <summary>
            /// 构造方法
            /// </summary>
            /// <param name="data"></param>
            /// <param name="expireMillisecond"></param>
            public CacheEntry(I data, int expireMillisecond)
            {
                SetValue(data);
                // -1 maps to DateTime.MaxValue, which the current time never exceeds, so the entry
                // never expires. Any other negative value gives a past time, so the entry is
                // already expired.
                if (expireMillisecond == -1) SetExpiration(DateTime.MaxValue);
                else SetExpiration(DateTime.Now.AddMilliseconds(expireMillisecond));
            }
        }
    }
}
