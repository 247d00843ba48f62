/*
 * Queues HTTP downloads by priority, runs them on a fixed set of background threads, and keeps
 * their bodies and etags in a SQLite-backed Akavache blob cache. Callers enqueue through
 * DownloadUrl. Each worker thread loops in DownloadNext, which moves the head item of the highest
 * non-empty priority list into the inflight map and hands it to StartDownloadItem.
 * StartDownloadItem may answer from the cache first, then issues the request, stores the body and
 * calls the completion callback, with HandleConnectionFailed covering errors. The queue maps are
 * guarded by a lock on _PrioritizedDownloadItems and the inflight map by its own lock, taken in
 * that order whenever both are held.
 */
using Android.App;
using Akavache;
using Akavache.Sqlite3;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.CachedHttpDownloaderXamarin
{

    public static class CachedHttpDownloader
    {
        static readonly string TAG = "CachedHttpDownloader";

        /// <summary>
        /// Created on first access, so CACHE_FOLDER must be set before any cache call. The database
        /// file lives at the cache dir, then CACHE_FOLDER, then CachedHttpDownloader. The directory
        /// is created and the SQLite provider registered before the blob cache opens the file.
        /// </summary>
        static readonly Lazy<IBlobCache> _Cache = new Lazy<IBlobCache>(() => {
            var parent = Path.Combine(FileSystemUtils.GetCacheDir(), CACHE_FOLDER);
            var cacheFile = Path.Combine(parent, typeof(CachedHttpDownloader).Name);
            Directory.CreateDirectory(parent);
            raw.SetProvider(new SQLite3Provider_e_sqlite3());
            return new SQLitePersistentBlobCache(cacheFile, BlobCache.TaskpoolScheduler);
        });

        /// <summary>
        /// Public and mutable, but read only when _Cache is first evaluated.
        /// </summary>
        public static string CACHE_FOLDER = "CachedHttpDownloader";
        /// <summary>
        /// Key added to every callback's headers: true when the entry came from the cache, false
        /// for a fresh download or an empty failure entry.
        /// </summary>
        public static string IS_CACHED_KEY = "IsCached";

        /// <summary>
        /// Sets how many worker threads the static constructor starts. DownloadNext also reads it
        /// on each call as the cap on inflight items, so a later change alters the cap but not the
        /// thread count.
        /// </summary>
        public static int NUM_DOWNLOAD_THREADS = 4;
        /// <summary>
        /// Applied to ServicePointManager once, in the static constructor.
        /// </summary>
        public static int DEFAULT_CONNECTION_LIMIT = 10;
        /// <summary>
        /// Milliseconds, read per request for both the connect and read-write timeouts; 10000 is 10
        /// seconds.
        /// </summary>
        public static int TIME_OUT = 10000;

        static readonly string SEED_LIST_FILENAME = "seedList.txt";
        static readonly string SEED_VERSION_FILENAME = "seedVersion.txt";
        /// <summary>
        /// Preference key holding the seed version last fully inserted by SeedCache.
        /// </summary>
        static readonly string SEED_VERSION_KEY = "SEED_VERSION";
        /// <summary>
        /// Header name as stored in Entry.Headers; seed headers are lowercased so they match it.
        /// </summary>
        static readonly string ETAG_KEY = "etag";

        /// <summary>
        /// Queued items per priority. SortedDictionary orders enum keys by value, so enumeration
        /// goes Immediate, High, Normal, Low. This object is also the lock for the queue and for
        /// _DownloadItems.
        /// </summary>
        static SortedDictionary<Priority, LinkedList<DownloadItem>> _PrioritizedDownloadItems = new SortedDictionary<Priority, LinkedList<DownloadItem>>();
        /// <summary>
        /// The same queued items indexed by url, used to join duplicate requests and to tell
        /// workers whether anything is queued. Emptied lists are removed, so Count is zero only
        /// when no item is queued.
        /// </summary>
        static Dictionary<string, List<DownloadItem>> _DownloadItems = new Dictionary<string, List<DownloadItem>>();
        /// <summary>
        /// Items taken by a worker and not yet finished, by url. Its total size is the concurrency
        /// cap that DownloadNext checks.
        /// </summary>
        static Dictionary<string, HashSet<DownloadItem>> _InflightDownloadItems = new Dictionary<string, HashSet<DownloadItem>>();
        static Thread[] _DownloadThreads;
        /// <summary>
        /// Set once per queued item to wake one worker blocked in DownloadNext.
        /// </summary>
        static AutoResetEvent _AutoResetEvent;
        static string _UserAgent;

        /// <summary>
        /// Default skips the cache lookup by address; ReturnCachedThenLatest returns the cached
        /// entry first and then revalidates it with its etag.
        /// </summary>
        public enum CachingPolicy
        {
            Default,
            ReturnCachedThenLatest
        }

        public enum Priority
        {
            Immediate,
            High,
            Normal,
            Low
        }

        /// <summary>
        /// One request from one caller; the same url can have several items when their tags differ.
        /// </summary>
        private class DownloadItem
        {
            public string _Url;
            public Priority _Priority;
            public CachingPolicy _Policy;
            /// <summary>
            /// Compared by reference to join and cancel requests, and cleared to null once the item
            /// is cancelled or finished.
            /// </summary>
            public object _Tag;
            /// <summary>
            /// Multicast delegate; a duplicate request for the same queued url and tag adds its
            /// callback here.
            /// </summary>
            public Action<HttpResponse> _CompleteCallback;
            public Action<int> _ProgressCallback;
            public HttpWebRequest _HttpWebRequest;
            /// <summary>
            /// Disposed when the item is cancelled from the queue or leaves the inflight map. It is
            /// cancelled for inflight items so that later callbacks are suppressed.
            /// </summary>
            public CancellationTokenSource _CancellationTokenSource;
        }

        /// <summary>
        /// Cached record: the body bytes and the headers kept with it. Downloads keep only the
        /// etag; seeded entries keep every lowercased header.
        /// </summary>
        public class Entry
        {
            public byte[] Content;
            public Dictionary<string, object> Headers = new Dictionary<string, object>();
        }

        public class HttpResponse : Entry
        {
        }

        /// <summary>
        /// Runs before the class is first used and starts the worker threads. Each one loops on
        /// DownloadNext forever and logs any exception, so one failure does not end the thread.
        /// Background threads do not keep the process alive.
        /// </summary>
        static CachedHttpDownloader()
        {
            ServicePointManager.DefaultConnectionLimit = DEFAULT_CONNECTION_LIMIT;
            _AutoResetEvent = new AutoResetEvent(false);
            _DownloadThreads = new Thread[NUM_DOWNLOAD_THREADS];
            for (var i = 0; i < NUM_DOWNLOAD_THREADS; i++) {
                _DownloadThreads[i] = new Thread(() => {
                    while (true) {
                        try {
                            DownloadNext();
                        } catch (Exception exception) {
                            Log.ForContext("TAG", TAG).Error(exception, "Download thread crashed");
                        }
                    }
                });
                _DownloadThreads[i].IsBackground = true;
                _DownloadThreads[i].Start();
            }
            _UserAgent = MiscUtils.GetUserAgent();
        }

        /// <summary>
        /// Blocks on the cache lookup. Any error, including a missing key, becomes null and is
        /// reported as not cached. Seeded entries that have an etag are keyed by that etag, not by
        /// their url.
        /// </summary>
        public static bool UrlIsCached(string url)
        {
            var createdAt = _Cache.Value.GetCreatedAt(url).Catch(Observable.Return<DateTimeOffset?>(null)).Wait();
            return createdAt != null;
        }

        /// <summary>
        /// This and the overloads below fill defaults (Normal priority, Default policy, null tag
        /// and null progress) and forward to the full form.
        /// </summary>
        public static void DownloadUrl(string url, Action<HttpResponse> completeCallback)
        {
            DownloadUrl(url, Priority.Normal, CachingPolicy.Default, null, null, completeCallback);
        }

        public static void DownloadUrl(string url, Action<int> progressCallback, Action<HttpResponse> completeCallback)
        {
            DownloadUrl(url, Priority.Normal, CachingPolicy.Default, null, progressCallback, completeCallback);
        }

        public static void DownloadUrl(string url, Priority priority, CachingPolicy policy, Action<int> progressCallback, Action<HttpResponse> completeCallback)
        {
            DownloadUrl(url, priority, policy, null, progressCallback, completeCallback);
        }

        public static void DownloadUrl(string url, CachingPolicy policy, Action<HttpResponse> completeCallback)
        {
            DownloadUrl(url, Priority.Normal, policy, null, null, completeCallback);
        }

        public static void DownloadUrl(string url, Priority priority, CachingPolicy policy, Action<HttpResponse> completeCallback)
        {
            DownloadUrl(url, priority, policy, null, null, completeCallback);
        }

        public static void DownloadUrl(string url, Priority priority, CachingPolicy policy, object tag, Action<HttpResponse> completeCallback)
        {
            DownloadUrl(url, priority, policy, tag, null, completeCallback);
        }

        /// <summary>
        /// If an item for the same url and the same tag object is still queued, the new callback is
        /// chained onto it and no second request is made; items already inflight are not joined.
        /// Otherwise a fresh item is queued and one worker is woken.
        /// </summary>
        public static void DownloadUrl(string url, Priority priority, CachingPolicy policy, object tag, Action<int> progressCallback, Action<HttpResponse> completeCallback)
        {
            Log.ForContext("TAG", TAG).Debug("DownloadUrl {url}", url);
            lock (_PrioritizedDownloadItems) {
                List<DownloadItem> itemsForUrl;
                if (_DownloadItems.TryGetValue(url, out itemsForUrl)) {
                    // Reference comparison, so two null tags match.
                    var item = itemsForUrl.Find(x => x._Tag == tag);
                    if (item != null) {
                        item._CompleteCallback += completeCallback;
                        return;
                    }
                }
            }
            var downloadItem = new DownloadItem {
                _Url = url,
                _Priority = priority,
                _Policy = policy,
                _Tag = tag,
                _CompleteCallback = completeCallback,
                _ProgressCallback = progressCallback,
                _CancellationTokenSource = new CancellationTokenSource()
            };
            QueueDownloadItem(downloadItem);
        }

        /// <summary>
        /// Drops every queued item whose tag is the same object and cancels every inflight one;
        /// passing null matches all untagged items. Queued items are unlinked from both queue maps.
        /// Inflight ones are only marked cancelled, so their request keeps running, but
        /// StartDownloadItem and CallCompleteWithEntry skip the callback.
        /// </summary>
        public static void CancelDownload(object tag)
        {
            lock (_PrioritizedDownloadItems) {
                lock (_InflightDownloadItems) {
                    // Removing nodes from the linked lists while enumerating the dictionary is
                    // allowed because the dictionary itself does not change; next is saved before
                    // a node is removed.
                    foreach (var items in _PrioritizedDownloadItems) {
                        var node = items.Value.First;
                        LinkedListNode<DownloadItem> next;
                        while (node != null) {
                            next = node.Next;
                            if (node.Value._Tag == tag) {
                                node.Value._Tag = null;
                                node.Value._CancellationTokenSource.Dispose();
                                items.Value.Remove(node);
                                // Each queued item is also listed under its url, so both indexes
                                // shrink together and empty url entries are dropped.
                                var itemsForUrl = _DownloadItems[node.Value._Url];
                                itemsForUrl.Remove(node.Value);
                                if (itemsForUrl.Count == 0) {
                                    _DownloadItems.Remove(node.Value._Url);
                                }
                                Log.ForContext("TAG", TAG).Debug("Canceled queued item: {0}", node.Value._Url);
                            }
                            node = next;
                        }
                    }

                    // Keys are copied first because empty url sets are removed from the dictionary
                    // inside the loop.
                    var keys = new List<string>(_InflightDownloadItems.Keys);
                    foreach (var key in keys) {
                        var items = _InflightDownloadItems[key];
                        items.RemoveWhere(item => {
                            if (item._Tag == tag) {
                                item._CancellationTokenSource.Cancel();
                                item._Tag = null;
                                Log.ForContext("TAG", TAG).Debug("Canceled inflight item: {0}", item._Url);
                                return true;
                            }
                            return false;
                        });
                        if (items.Count == 0) {
                            _InflightDownloadItems.Remove(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads bundled responses from the app's assets into the cache once per seed version.
        /// seedList.txt is a JSON array whose items give url, path (appended to seedDir as plain
        /// text) and headers. Each entry is stored under its unquoted etag, or under its url when
        /// it has none, so the "address|key" form in StartDownloadItem finds it. Any exception is
        /// logged and leaves the version unsaved, so the next call tries again.
        /// </summary>
        public static void SeedCache(string seedDir)
        {
            try {
                var seedVersionPath = Path.Combine(seedDir, SEED_VERSION_FILENAME);
                string seedVersion;
                using (var reader = new StreamReader(Application.Context.Assets.Open(seedVersionPath), Encoding.UTF8)) {
                    seedVersion = reader.ReadToEnd();
                }
                // Exact text comparison, line endings included; a null preference never matches.
                if (seedVersion.Equals(PreferencesUtils.GetStringPreference(SEED_VERSION_KEY, null))) {
                    return;
                }

                var seedListPath = Path.Combine(seedDir, SEED_LIST_FILENAME);
                JArray seedList;
                using (var stream = Application.Context.Assets.Open(seedListPath)) {
                    seedList = (JArray)JToken.ReadFrom(new JsonTextReader(new StreamReader(stream, Encoding.UTF8)));
                }

                // Entries with the same key are inserted once, and the first one in list order
                // wins.
                var urlEtagsSeen = new HashSet<string>();
                // One count held by the loop itself, so inserts that complete while entries are
                // still being queued cannot bring it to zero.
                int cachedEntries = 1;
                foreach (var item in seedList) {
                    if (item == null) {
                        continue;
                    }
                    var url = (string)item["url"];
                    var path = seedDir + (string)item["path"];
                    var entry = new Entry();
                    // Header names are lowercased so ETAG_KEY finds an ETag header in any casing.
                    // An item without a headers object throws and ends the whole seeding in the
                    // catch below.
                    foreach (var header in (JObject)item["headers"]) {
                        entry.Headers.Add(header.Key.ToLower(), (string)header.Value);
                    }

                    if (entry.Headers.ContainsKey(ETAG_KEY) && entry.Headers[ETAG_KEY] != null) {
                        // Parse accepts strong or weak tags, and Tag keeps the quotes: W/"abc"
                        // gives "abc", which the Trim below turns into abc. A value without quotes
                        // throws and ends the seeding.
                        var eTag = EntityTagHeaderValue.Parse(entry.Headers[ETAG_KEY] as string);
                        entry.Headers[ETAG_KEY] = eTag.Tag;
                    }
                    // Example: with an etag the key is the bare tag. With no etag header, the key
                    // is the url itself.
                    var urlEtag = (entry.Headers.ContainsKey(ETAG_KEY) ? entry.Headers[ETAG_KEY] as string : null) ?? url;
                    urlEtag = urlEtag.Trim('"');
                    if (urlEtagsSeen.Contains(urlEtag)) {
                        continue;
                    }
                    urlEtagsSeen.Add(urlEtag);
                    using (var stream = Application.Context.Assets.Open(path)) {
                        using (var memoryStream = new MemoryStream()) {
                            stream.CopyTo(memoryStream);
                            entry.Content = memoryStream.ToArray();
                        }
                    }
                    // Example with two new entries: the count goes 1, 2, 3 as they are queued.
                    // Each completion takes one off, and whichever of the last completion or the
                    // final decrement below reaches zero saves the version, once.
                    Interlocked.Increment(ref cachedEntries);
                    // Inserts complete on pool threads, so the counter changes atomically; errors
                    // leave it above zero and the version unsaved.
                    _Cache.Value.InsertObject(urlEtag, entry).Subscribe(unit => { }, () => {
                        if (Interlocked.Decrement(ref cachedEntries) == 0) {
                            PreferencesUtils.SetStringPreference(SEED_VERSION_KEY, seedVersion);
                        }
                    });
                }
                // Releases the loop's own count. With no new entries the count reaches zero here
                // directly.
                if (Interlocked.Decrement(ref cachedEntries) == 0) {
                    PreferencesUtils.SetStringPreference(SEED_VERSION_KEY, seedVersion);
                }
            } catch (Exception exception) {
                Log.ForContext("TAG", TAG).Error(exception, "Exception while seeding cache");
            }
        }

        /// <summary>
        /// async void, so it cannot be awaited. The worker thread that calls it runs until the
        /// first await that does not finish at once, then goes back to DownloadNext. The item is
        /// already in the inflight map when this starts.
        /// </summary>
        private async static void StartDownloadItem(DownloadItem item)
        {
            var url = item._Url;
            // A url of the form "address|key" names a cache key. A hit under key answers without
            // any request; otherwise only the address part is fetched. item._Url keeps the whole
            // string, which the queue and inflight maps use.
            var parts = url.Split(new char[] { '|' });
            if (parts.Length > 1) {
                var servedFromCache = await HandleIMBandwidthOptimization(parts, item);
                if (servedFromCache) {
                    return;
                }
                url = parts[0];
            }

            string etag = null;
            Entry cacheEntry = null;
            // With only two policies, this lookup by address runs only for ReturnCachedThenLatest.
            // The entry found supplies the If-None-Match etag and is passed on to
            // HandleConnectionFailed.
            if (item._Policy != CachingPolicy.Default) {
                var key = url;
                // get the content from cache
                var contentTask = _Cache.Value.GetObject<Entry>(key).Catch(Observable.Return<Entry>(null));
                cacheEntry = contentTask.Wait();
                if (cacheEntry != null) {
                    if (cacheEntry.Headers.ContainsKey(ETAG_KEY)) {
                        etag = cacheEntry.Headers[ETAG_KEY] as string;
                    }
                }
                // if url has entry then callback
                if (item._Policy == CachingPolicy.ReturnCachedThenLatest && cacheEntry != null) {
                    // Return the cached entry first; the request below then asks for the latest,
                    // with the entry's etag.
                    if (CallCompleteWithEntry(item, cacheEntry, true) == false) {
                        // If the callback threw on cached content, the entry is dropped so it is
                        // not served again; the download still goes ahead.
                        await _Cache.Value.Invalidate(key);
                    }
                }
            }

            // Cleared first so HandleConnectionFailed aborts only a request this call created.
            item._HttpWebRequest = null;
            try {
                item._HttpWebRequest = WebRequest.CreateHttp(url);
                item._HttpWebRequest.UserAgent = _UserAgent;
                item._HttpWebRequest.Timeout = TIME_OUT;
                item._HttpWebRequest.ReadWriteTimeout = TIME_OUT;
                if (etag != null) {
                    // Lets the server reply 304 when the cached copy is still current.
                    item._HttpWebRequest.Headers.Add("If-None-Match", etag);
                }

                var getResponseTask = item._HttpWebRequest.GetResponseAsync();
                // Only logs the fault; the await below still rethrows it into the catch blocks.
                getResponseTask.ContinueWith(task => {
                    if(task.Exception != null) {
                        Log.ForContext("TAG", TAG).Warning("-->download canceled while getting response");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);

                var httpResponse = (HttpWebResponse)await getResponseTask;

                // A 304 leaves the cached entry already returned; any other status but 200 is a
                // failure. Both release the response and the item's inflight place.
                if (httpResponse.StatusCode == HttpStatusCode.NotModified) {
                    // Not modified
                    httpResponse.Dispose();
                    RemoveInflightDownloadItem(item);
                    return;
                }
                if (httpResponse.StatusCode != HttpStatusCode.OK) {
                    // Error
                    httpResponse.Dispose();
                    HandleConnectionFailed(item, cacheEntry, "httpResponse.StatusCode != OK");
                    return;
                }
                // From here cacheEntry is the new download, so a later failure passes it, not the
                // older cached copy, to HandleConnectionFailed.
                cacheEntry = new Entry();
                var contentLength = httpResponse.ContentLength;
                var etagHeader = httpResponse.Headers[ETAG_KEY];
                if (etagHeader != null) {
                    cacheEntry.Headers.Add(ETAG_KEY, etagHeader);
                }

                using (var responseStream = httpResponse.GetResponseStream())
                using (var contentStream = new MemoryStream()) {
                    // Waited on by blocking, so a read failure arrives wrapped in an
                    // AggregateException.
                    var readResponseTask = responseStream.CopyToAsync(contentStream);
                    readResponseTask.ContinueWith(task => {
                        if (task.Exception != null) {
                            Log.ForContext("TAG", TAG).Warning("-->download canceled while reading");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                    readResponseTask.Wait();
                    cacheEntry.Content = contentStream.ToArray();
                }
                // ContentLength is -1 when the server sends none, which skips this check. For
                // example, a declared 1000 bytes with 998 received fails with no entry, so the
                // caller gets an empty, uncached result.
                if (contentLength >= 0 && cacheEntry.Content.Length != contentLength) {
                    HandleConnectionFailed(item, null, "readResponse != cacheEntry.ContentLength");
                    return;
                }
                // Stores under the key after the bar, which the next "url|key" request looks up
                // first, or else under the url.
                var insertObject = _Cache.Value.InsertObject(parts.Length > 1 ? parts[1] : url, cacheEntry);
                // The insert runs asynchronously and the callback below does not wait for it; a
                // caching error is only logged.
                insertObject.Subscribe(unit => {
                    // This happens prior to onCompleted
                }, e => {
                    // OnError
                    Log.ForContext("TAG", TAG).Error(e, "-->error caching");
                }, () => {
                    // onCompleted
                    Log.ForContext("TAG", TAG).Debug("-->entry cached");
                });
                // Leaving the inflight map before the callback frees a slot for DownloadNext. This
                // call also clears the tag and disposes the token source.
                RemoveInflightDownloadItem(item);
                // Set when CancelDownload ran while the request was inflight; the body is still
                // cached but not delivered.
                if (item._CancellationTokenSource.IsCancellationRequested) {
                    return;
                }
                if (item._CompleteCallback != null) {
                    CallCompleteWithEntry(item, cacheEntry);
                }
            } catch (WebException exception) {
                // Failures getting the response, such as a timeout, arrive here with whatever
                // entry cacheEntry holds at that point.
                HandleConnectionFailed(item, cacheEntry, exception.Message);
            } catch (AggregateException exception) {
                // The body read failed; as with a short read, the new entry holds nothing.
                HandleConnectionFailed(item, null, exception.Message);
            }
        }

        /// <summary>
        /// Aborts any request, frees the inflight slot, then chooses what the caller gets. With no
        /// entry, it gets an empty entry marked not cached. With an entry under Default policy, it
        /// gets that entry marked cached. Under ReturnCachedThenLatest there is no callback,
        /// because the lookup before the request already delivered any cached entry.
        /// </summary>
        private static void HandleConnectionFailed(DownloadItem item, Entry cacheEntry, string errorMessage)
        {
            Log.ForContext("TAG", TAG).Warning("HandleConnectionFailed {ErrorMessage}", errorMessage);
            if (item._HttpWebRequest != null) {
                item._HttpWebRequest.Abort();
            }
            RemoveInflightDownloadItem(item);
            if (cacheEntry == null) {
                Log.ForContext("TAG", TAG).Debug("-->no cached content");
                CallCompleteWithEntry(item, new Entry(), false);
            } else if (item._Policy != CachingPolicy.ReturnCachedThenLatest) {
                Log.ForContext("TAG", TAG).Debug("-->returning cached content");
                CallCompleteWithEntry(item, cacheEntry, true);
            }
        }

        /// <summary>
        /// Builds the response from a copy of the entry's headers plus IS_CACHED_KEY, so the stored
        /// entry is not changed. Returns false only if something threw: the callback, or an entry
        /// that already holds IS_CACHED_KEY. Callers use false to drop the cached entry. It returns
        /// true even when a null entry, cancellation or a missing callback skips the call.
        /// </summary>
        private static bool CallCompleteWithEntry(DownloadItem item, Entry entry, bool isCached = false)
        {
            try {
                if (entry != null &&
                    !item._CancellationTokenSource.IsCancellationRequested &&
                    item._CompleteCallback != null) {
                    var response = new HttpResponse();
                    var headers = new Dictionary<string, object>(entry.Headers);
                    headers.Add(IS_CACHED_KEY, isCached);
                    response.Headers = headers;
                    response.Content = entry.Content;

                    item._CompleteCallback(response);
                }
            } catch (Exception exception) {
                Log.ForContext("TAG", TAG).Error(exception, "-->completion callback crashed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the item to the tail of its priority list and to the url index under the queue
        /// lock, then wakes one waiting worker. Items of equal priority therefore start in arrival
        /// order.
        /// </summary>
        private static void QueueDownloadItem(DownloadItem downloadItem)
        {
            lock (_PrioritizedDownloadItems) {
                LinkedList<DownloadItem> items;
                if (_PrioritizedDownloadItems.TryGetValue(downloadItem._Priority, out items) == false) {
                    items = new LinkedList<DownloadItem>();
                    _PrioritizedDownloadItems.Add(downloadItem._Priority, items);
                }
                items.AddLast(downloadItem);

                List<DownloadItem> itemsForUrl;
                if (_DownloadItems.TryGetValue(downloadItem._Url, out itemsForUrl) == false) {
                    itemsForUrl = new List<DownloadItem>();
                    _DownloadItems[downloadItem._Url] = itemsForUrl;
                }
                itemsForUrl.Add(downloadItem);
            }
            _AutoResetEvent.Set();
        }

        /// <summary>
        /// Called in an endless loop by each worker, and waits on the event only when nothing is
        /// queued. After waking, another worker may already have taken the item, and the scan then
        /// finds nothing. The scan walks priorities from Immediate down and looks only at the head
        /// of each list. It stops without an item once the inflight total reaches
        /// NUM_DOWNLOAD_THREADS, and the loop then calls again at once.
        /// </summary>
        private static void DownloadNext()
        {
            // Monitor calls are used instead of lock so the lock can be released across the wait
            // and taken back afterwards.
            Monitor.Enter(_PrioritizedDownloadItems);
            if (_DownloadItems.Count == 0) {
                Monitor.Exit(_PrioritizedDownloadItems);
                _AutoResetEvent.WaitOne();
                Monitor.Enter(_PrioritizedDownloadItems);
            }
            DownloadItem downloadItem = null;
            foreach (var items in _PrioritizedDownloadItems) {
                lock (_InflightDownloadItems) {
                    if (InflightDownloadCount() >= NUM_DOWNLOAD_THREADS) {
                        break;
                    }
                    if (items.Value.Count > 0) {
                        downloadItem = items.Value.First.Value;
                        items.Value.RemoveFirst();

                        var itemsForUrl = _DownloadItems[downloadItem._Url];
                        itemsForUrl.Remove(downloadItem);
                        if (itemsForUrl.Count == 0) {
                            _DownloadItems.Remove(downloadItem._Url);
                        }

                        // A head item whose cancellation was requested is discarded, and the scan
                        // then moves to the next lower priority rather than the next item in this
                        // list.
                        if (!downloadItem._CancellationTokenSource.IsCancellationRequested) {
                            HashSet<DownloadItem> hashSet;
                            if (_InflightDownloadItems.TryGetValue(downloadItem._Url, out hashSet)) {
                                hashSet.Add(downloadItem);
                            } else {
                                _InflightDownloadItems.Add(downloadItem._Url, new HashSet<DownloadItem> { downloadItem });
                            }
                            break;
                        }
                    }
                }
            }
            Monitor.Exit(_PrioritizedDownloadItems);
            // Started after the lock is released, so cache and network work does not block other
            // workers or callers.
            if (downloadItem != null) {
                StartDownloadItem(downloadItem);
            }
        }

        /// <summary>
        /// Sums all inflight sets. The lock is re-entrant, so DownloadNext can call this while
        /// already holding it.
        /// </summary>
        private static int InflightDownloadCount()
        {
            var totalCount = 0;
            lock (_InflightDownloadItems) {
                foreach (var tuple in _InflightDownloadItems) {
                    totalCount += tuple.Value.Count;
                }
            }
            return totalCount;
        }

        /// <summary>
        /// Also clears the tag and disposes the token source, so a removed item no longer matches
        /// CancelDownload. Does nothing if the item is not in the map, for example after
        /// CancelDownload has already removed it.
        /// </summary>
        private static void RemoveInflightDownloadItem(DownloadItem item)
        {
            lock (_InflightDownloadItems) {
                // remove from inflight
                HashSet<DownloadItem> inflightHashset;
                if (_InflightDownloadItems.TryGetValue(item._Url, out inflightHashset)) {
                    inflightHashset.Remove(item);
                    item._Tag = null;
                    item._CancellationTokenSource.Dispose();
                    if (inflightHashset.Count == 0) {
                        _InflightDownloadItems.Remove(item._Url);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the key after the bar, and a hit is delivered as cached and ends the item. If
        /// the callback throws, the key is invalidated and false lets StartDownloadItem download
        /// the address instead. A miss also returns false, as does a call with a single part.
        /// </summary>
        private async static Task<bool> HandleIMBandwidthOptimization(string[] parts, DownloadItem item)
        {
            if (parts.Length > 1) {
                var key = parts[1];
                var cacheEntry = _Cache.Value.GetObject<Entry>(key).Catch(Observable.Return<Entry>(null)).Wait();
                if (cacheEntry != null) {
                    Log.ForContext("TAG", TAG).Debug("-->etag found in cache");
                    if (CallCompleteWithEntry(item, cacheEntry, true) == false) {
                        // a crash occurred in the handler so remove from cache
                        await _Cache.Value.Invalidate(key);
                        return false;
                    }
                    // Only an answer served from the cache frees the inflight slot here; on the
                    // false paths the download path frees it later.
                    RemoveInflightDownloadItem(item);
                    return true;
                }
                Log.ForContext("TAG", TAG).Debug("-->etag not found in cache");
            }
            return false;
        }
    }
}
