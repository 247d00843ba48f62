/*
 * Downloads a zip archive through CachedHttpDownloader, extracts it into a target directory and
 * reports each stage to registered IDataDownloadProgress listeners. DownloadFile stores the
 * directory and context in instance fields, starts a low-priority request owned by this instance
 * and then notifies listeners with Started. Progress arrives through ProgressCallback, and the
 * completion callback moves extraction to a background task before it sends Completed or Failed.
 * The listener list is copied under its lock before each round of notifications, so a listener can
 * add or remove itself during a callback. A static constructor runs ApplyUnzipHack once before the
 * type is first used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Reflection;
using System.Globalization;
using Serilog;

namespace SelreBex.CachedHttpDownloaderXamarin {
    public class ProductDownloader {
        private static readonly string TAG = "ProductDownloader";

        /// <summary>
        /// Keys in the data passed to ProgressChanged: Context comes with every event, Progress
        /// only with Progressed, DownloadResult only with Failed and DataIsCached only with
        /// Completed.
        /// </summary>
        public static string DataIsCachedKey = "DataIsCached";
        public static string ContextKey = "Context";
        public static string ProgressKey = "Progress";
        public static string DownloadResultKey = "DownloadResult";

        private readonly List<IDataDownloadProgress> _DownloadListerners = new List<IDataDownloadProgress> ();

        /// <summary>
        /// A listener already present is not added again, so it gets each event once.
        /// </summary>
        public void AddProgressListener (IDataDownloadProgress progressListener) {
            lock (_DownloadListerners) {
                if (!_DownloadListerners.Contains (progressListener)) {
                    _DownloadListerners.Add (progressListener);
                }
            }
        }

        public void RemoveProgressListener (IDataDownloadProgress progressListener) {
            lock (_DownloadListerners) {
                _DownloadListerners.Remove (progressListener);
            }
        }

        /// <summary>
        /// Holds the context of the latest DownloadFile call for ProgressCallback; each call
        /// replaces it and the target directory.
        /// </summary>
        private object _Context;

        static ProductDownloader() {
            ApplyUnzipHack ();
        }

        public string DownloadTargetDirectory {
            get {
                return _DownloadTargetDirectory;
            }
        }
        private string _DownloadTargetDirectory;
        public void DownloadFile (string url, string saveTo, object context) {
            _DownloadTargetDirectory = saveTo;
            _Context = context;
            CachedHttpDownloader.DownloadUrl(url, CachedHttpDownloader.Priority.Low, CachedHttpDownloader.CachingPolicy.Default, this, ProgressCallback, (response) => {
                Task.Factory.StartNew(()=> {
                    Log.ForContext("TAG", TAG).Information("DownloadFile::onDownloadComplete");
                    // The header says whether the body came from the cache, which decides below
                    // whether existing files are rewritten.
                    var isCached = (bool)response.Headers[CachedHttpDownloader.IS_CACHED_KEY];
                    DownloadResult result = DownloadResult.Succeeded;
                    if (response.Content != null && response.Content.Length > 0) {
                        try {
                            if (!Directory.Exists(_DownloadTargetDirectory)) {
                                Directory.CreateDirectory(_DownloadTargetDirectory);
                            }
                            // The trailing separator makes the prefix test match whole folder
                            // names, so a base of /data/pkg/ does not accept /data/pkg2/a.
                            string baseFullPath = Path.GetFullPath(_DownloadTargetDirectory);
                            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                                baseFullPath += Path.DirectorySeparatorChar;
                            }
                            using (var mem = new MemoryStream(response.Content)) {
                                using (ZipArchive archive = new ZipArchive(mem, ZipArchiveMode.Read)) {
                                    foreach (var entry in archive.Entries) {
                                        // GetFullPath resolves ".." segments, so an entry like
                                        // "../x" lands outside the base, throws and becomes
                                        // ExtractionFailure; files extracted before it stay on
                                        // disk.
                                        string targetPath = Path.GetFullPath(Path.Combine(_DownloadTargetDirectory, entry.FullName));
                                        if (!IsWithinDirectory(baseFullPath, targetPath)) {
                                            throw new InvalidDataException("Archive entry resolves outside the target directory: " + entry.FullName);
                                        }
                                        // An entry with an empty Name is a folder, so only the
                                        // folder is created.
                                        if (String.IsNullOrEmpty(entry.Name)) {
                                            Directory.CreateDirectory(targetPath);
                                            continue;
                                        }
                                        // A file is written when missing, when its length differs
                                        // from the entry, or when the response was not cached; a
                                        // same-length file from a cached response is kept.
                                        if (!File.Exists(targetPath) || 
                                            ((File.Exists(targetPath)) && (new FileInfo(targetPath).Length != entry.Length || !isCached))) {
                                            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                                            // ExtractToFile without the overwrite flag throws if
                                            // the file exists, so the old file is removed first.
                                            if (File.Exists(targetPath)) {
                                                File.Delete(targetPath);
                                            }
                                            entry.ExtractToFile(targetPath);
                                        } else {
                                            continue;
                                        }
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Log.ForContext("TAG", TAG).Error(ex, "DownloadFile write to file error");
                            result = DownloadResult.ExtractionFailure;
                        }
                    } else {
                        result = DownloadResult.DownloadFailure;
                    }
                    // Completion reports the captured context parameter, not _Context, so it keeps
                    // the value of its own call.
                    var data = new Dictionary<string, object> ();
                    data.Add(ContextKey, context);

                    List<IDataDownloadProgress> downloadListeners = new List<IDataDownloadProgress> ();
                    lock (_DownloadListerners) {
                        downloadListeners.AddRange (_DownloadListerners);
                    }
                    if (result != DownloadResult.Succeeded) {
                        Log.ForContext("TAG", TAG).Warning("DownloadFile download failed");
                        // Any remaining request for this owner is cancelled before listeners get
                        // the failure code.
                        CachedHttpDownloader.CancelDownload(this);
                        data[DownloadResultKey] = result;
                        foreach (var l in downloadListeners) {
                            l.ProgressChanged(this, DownloadEvent.Failed, data);
                        }
                    }
                    else {
                        Log.ForContext("TAG", TAG).Information("DownloadFile download succeeded");
                        data[DataIsCachedKey] = isCached;
                        foreach (var l in downloadListeners) {
                            l.ProgressChanged(this, DownloadEvent.Completed, data);
                        }
                    }
                });
            });
            List<IDataDownloadProgress> listeners;
            lock (_DownloadListerners) {
                listeners = new List<IDataDownloadProgress> (_DownloadListerners);
            }
            // Started is sent after DownloadUrl has returned.
            foreach (var l in listeners) {
                l.ProgressChanged (this, DownloadEvent.Started, new Dictionary<string, object> {
                    { ContextKey, context }
                });
            }
        }

        /// <summary>
        /// Forwards each progress value with the stored context to a snapshot of the listeners.
        /// </summary>
        private void ProgressCallback(int progress) {
            List<IDataDownloadProgress> downloadListeners;
            lock (_DownloadListerners) {
                downloadListeners = new List<IDataDownloadProgress> (_DownloadListerners);
            }
            foreach (var l in downloadListeners) {
                l.ProgressChanged (this, DownloadEvent.Progressed, new Dictionary<string, object> {
                    { ContextKey, _Context },
                    { ProgressKey, progress },
                });
            }
        }

        public interface IDataDownloadProgress {
            void ProgressChanged (ProductDownloader downloader, DownloadEvent evt, Dictionary<string, object> data);
        }

        /// <summary>
        /// Adding a separator lets a path equal to the base folder itself pass; the ordinal
        /// comparison is case-sensitive.
        /// </summary>
        private static bool IsWithinDirectory (string baseFullPath, string fullPath) {
            string withSeparator = fullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? fullPath
                : fullPath + Path.DirectorySeparatorChar;
            return withSeparator.StartsWith(baseFullPath, StringComparison.Ordinal);
        }

        private static void ApplyUnzipHack(){
            // Registering the code-page provider lets Encoding.GetEncoding resolve legacy code
            // pages the runtime lacks by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            int acp = CultureInfo.CurrentCulture.TextInfo.OEMCodePage;
            int ocp = CultureInfo.CurrentCulture.TextInfo.OEMCodePage;
            // If the culture's OEM code page cannot be loaded, ocp becomes UTF-8's code page
            // number, which sends control into the branch below.
            try {
                Encoding.GetEncoding(acp);
            }catch(System.Exception ex) {
                Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                ocp = System.Text.Encoding.UTF8.CodePage;
            }

            if (ocp != acp) {
                TextInfo ti = CultureInfo.CurrentCulture.TextInfo;
                // The reflection relies on non-public field and type names; if one is absent,
                // GetField or GetType returns null, the next call throws, and because this runs in
                // the static constructor the first use of the type fails with
                // TypeInitializationException.
                FieldInfo fieldinfo = ti.GetType().GetField("m_cultureData", BindingFlags.NonPublic | BindingFlags.Instance);
                Object tiObject = fieldinfo.GetValue(ti);
                FieldInfo oemFieldInfo = tiObject.GetType().GetField("iDefaultOemCodePage", BindingFlags.NonPublic | BindingFlags.Instance);
                oemFieldInfo.SetValue(tiObject, System.Text.Encoding.UTF8.CodePage);

                Type archiveEncodingType = typeof(ZipArchive).Assembly.GetType("SharpCompress.Common.ArchiveEncoding");
                FieldInfo defaultFieldInfo = archiveEncodingType.GetField("Default");
                Object archiveTiObject = defaultFieldInfo.GetValue(null);
                oemFieldInfo.SetValue(tiObject, acp);
            }
        }
    }
}
