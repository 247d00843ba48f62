/*
 * Downloads a zip archive through CachedHttpDownloader, unpacks it into a folder, and reports the
 * outcome to registered listeners. DownloadFile stores the caller's context, starts the request,
 * and then raises STARTED to each listener. Progress ticks arrive through ProgressCallback. The
 * completion callback extracts the archive on a separate task and then raises COMPLETED or FAILED.
 * Every event carries a dictionary keyed by the public key strings, and the listener list is
 * shared across threads under a lock.
 */
using SelreBex.CachedHttpDownloaderXamarin;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace SelreBex.DrabetixNCAAFShared
{
	/// <summary>
	/// Product downloader class.
	/// </summary>
	public class ProductDownloader
	{
        static string TAG = "ProductDownloader";
        /// <summary>
        /// Key in a COMPLETED event's data that says whether the response came from the cache.
        /// </summary>
        public static string DataIsCachedKey = "DataIsCached";
		public static string ContextKey = "Context";
		public static string ProgressKey = "Progress";

		/// <summary>
		/// Download flow sequence.
		/// </summary>
		public enum DownloadEvent
		{
			STARTED_EVENT = 0,
			PROGRESS_EVENT,
			COMPLETED_EVENT,
			FAILED_EVENT,
			CANCELED_EVENT
		}

		/// <summary>
		/// Data download progress listener interface.
		/// </summary>
		public interface IDataDownloadProgress
		{
			void ProgressChanged (DownloadEvent evt, Dictionary<string, object> data);
		}

		#region Private Variables
		/// <summary>
		/// Context of the most recent DownloadFile call. Progress events report this value, so
		/// overlapping downloads on one instance share it.
		/// </summary>
		object _Context = null;
		List<IDataDownloadProgress> downloadListerners = new List<IDataDownloadProgress>();
		/// <summary>
		/// Written on the task started by the completion callback and read there before any event
		/// is raised.
		/// </summary>
		volatile bool downloadSucceeded = true;
		#endregion

		#region Public Methods
		/// <summary>
		/// Add a new listener to this downloader.
		/// </summary>
		/// <param name="progressListener">Progress listener.</param>
		public void AddProgressListener (IDataDownloadProgress progressListener)
		{
			lock (downloadListerners) {
				// Duplicates are ignored, so a listener added twice still receives each event
				// once.
				if (!downloadListerners.Contains (progressListener)) {
					downloadListerners.Add (progressListener);
				}
			}
		}

		/// <summary>
		/// Removes a listener and free it's references.
		/// </summary>
		/// <param name="progressListener">Progress listener.</param>
		public void RemoveProgressListener (IDataDownloadProgress progressListener)
		{
			lock (downloadListerners) {
				downloadListerners.Remove (progressListener);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Generic progress callback called by the downloader.
		/// </summary>
		/// <param name="progress">Progress of operation in percentage.</param>
		private void ProgressCallback (int progress)
		{
			// Each listener gets its own dictionary. For example, a progress of 50 arrives as
			// ProgressKey = 50 together with the stored context.
			foreach (IDataDownloadProgress temp in downloadListerners) {
				temp.ProgressChanged (DownloadEvent.PROGRESS_EVENT, new Dictionary<string, object>() {
					{ContextKey, _Context},
					{ProgressKey, progress}
				});
			}
		}

		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="saveTo">Save to.</param>
		/// <param name="context">Context.</param>
		public void DownloadFile (string url, string saveTo, object context)
		{
			// Stored for ProgressCallback, which receives only the percentage and has no access to
			// the context argument.
			_Context = context;
			// Passes this instance as the request owner, so the failure path can call
			// CancelDownload with the same object.
			CachedHttpDownloader.DownloadUrl(url, CachedHttpDownloader.Priority.Low, CachedHttpDownloader.CachingPolicy.Default, this, ProgressCallback, (response) => {
				// StartNew returns immediately, so extraction and event delivery happen off the
				// downloader's completion callback.
				Task.Factory.StartNew(()=>{
					Log.ForContext("TAG", TAG).Information("DownloadFile::onDownloadComplete");
					// Reset on each completion. A write error or an empty body below sets it to
					// false.
					downloadSucceeded = true;
					// The cached flag from the response headers decides below whether files
					// already on disk are rewritten.
					bool isCached = (bool)response.Headers[CachedHttpDownloader.IS_CACHED_KEY];
					if(response.Content != null && response.Content.Length > 0) {
						try {
							if (!Directory.Exists(saveTo)) {
								Directory.CreateDirectory(saveTo);
							}
							// A trailing separator is added so that the prefix test below cannot
							// match a sibling folder. For example, /data/pack2 does not pass for
							// /data/pack.
							string basePath = Path.GetFullPath(saveTo);
							if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
								basePath += Path.DirectorySeparatorChar;
							}
							using (var stream = new MemoryStream(response.Content)) { //data download, which is a byte[]
								using (var archive = new ZipArchive(stream, ZipArchiveMode.Read)) {
									foreach (ZipArchiveEntry entry in archive.Entries)
									{
										string path = Path.Combine (saveTo, entry.FullName);
										// An entry whose resolved path leaves saveTo, for example
										// "../x", is logged and skipped instead of extracted.
										if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal)) {
											Log.ForContext("TAG", TAG).Warning("DownloadFile skipping entry outside target folder: {Entry}", entry.FullName);
											continue;
										}

										// An empty Name marks a directory entry such as "images/".
										if (String.IsNullOrEmpty (entry.Name)) {
											Directory.CreateDirectory (path); // create
										} else if (!File.Exists(path) || (File.Exists(path) && new FileInfo(path).Length != entry.Length || !isCached)) {
											Directory.CreateDirectory(Path.GetDirectoryName(path));
											// ExtractToFile without the overwrite flag throws if
											// the file exists, so any old copy is deleted first.
											if(File.Exists(path)) {
												File.Delete(path);
											}
											entry.ExtractToFile(path);
										}
									}
								}
							}
						} 
						catch (Exception e) {
							//unable to write file to disk
							Log.ForContext("TAG", TAG).Error(e, "DownloadFile write to file error");
							// Any IO or archive error fails the whole download, even if earlier
							// entries were already written.
							downloadSucceeded = false;
						}
					}
					else {
						// A null or empty body counts as a failure.
						downloadSucceeded = false;
					}

					Dictionary<string, object> data = new Dictionary<string, object> () {
						{ContextKey, context}
					};
					IDataDownloadProgress[] listeners;
					lock (downloadListerners) {
						// The list is snapshotted under the lock so that listeners can add or
						// remove themselves while being notified.
						listeners = downloadListerners.ToArray ();
					}
					if (!downloadSucceeded) {
						Log.ForContext("TAG", TAG).Warning("DownloadFile download failed");

						CachedHttpDownloader.CancelDownload(this);
						foreach (IDataDownloadProgress temp in listeners) {
							temp.ProgressChanged (DownloadEvent.FAILED_EVENT, data);
						}
					}
					else {
						Log.ForContext("TAG", TAG).Information("DownloadFile download succeeded");
						// Only COMPLETED data carries DataIsCachedKey; FAILED data holds the
						// context alone.
						data [DataIsCachedKey] = isCached;
						foreach (IDataDownloadProgress temp in listeners) {
							temp.ProgressChanged (DownloadEvent.COMPLETED_EVENT, data);
						}
					}
				});
			});
			// STARTED is raised only after DownloadUrl has returned, and this loop does not take
			// the lock.
			foreach (IDataDownloadProgress temp in downloadListerners) {
				Dictionary<string, object> startedData = new Dictionary<string, object> () { {ContextKey, context} };
				temp.ProgressChanged (DownloadEvent.STARTED_EVENT, startedData);
			}
		}
		#endregion
	}
}
