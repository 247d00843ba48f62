/*
 * Keeps the user's media gallery in two parts. The local part is a directory where each copied
 * media file sits beside a binary-serialized ".meta" file describing it. The remote part is
 * fetched page by page from a gallery web service. The constructor builds the file paths, creates
 * the directory and loads the local items and the liked and flagged id sets from disk, so every
 * later call works on that in-memory state. The upload, show, hide, delete, location, like, flag
 * and fetch calls each build a RestSharp request to a URL under the gallery base and attach an
 * authenticator made from the access id and shared secret. On a 200 response most of them update
 * the item, the lists or the id sets and write the change to disk. Argument checks throw before
 * any request, while request failures are logged and reported as false.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SelreBex.MiscUtilsXamarin;
using SelreBex.SyveTo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;
using SelreBex.AuthenticationManagerXamarin;
using AuthenticationManager = SelreBex.AuthenticationManagerXamarin.AuthenticationManager;

namespace SelreBex.ValdaLio.Gallery
{
    #region Gallery Manager
    /// <summary>
    /// One instance owns the in-memory view of the local gallery directory, the remote pages
    /// fetched so far and the two id sets. The list accessors hand out the live lists, so callers
    /// see later inserts, removals and full-refresh replacements only by reading the property
    /// again.
    /// </summary>
    public class GalleryManager
    {
        #region Static Data
        /// <summary>
        /// Attached as the "TAG" property on every log context this class creates, so all its
        /// entries can be filtered together.
        /// </summary>
        private static readonly string TAG = "GalleryManager";
        #endregion

        #region Member Data
        /// <summary>
        /// Supplies the age checks used to gate sharing and the UserFacebookId value that every
        /// write request sends as "userId".
        /// </summary>
        private AuthenticationManager _AuthManager;

        /// <summary>
        /// New items from AddLocalGalleryItem go to index 0, ahead of everything loaded at start.
        /// </summary>
        private List<LocalGalleryItem> _LocalGalleryItems;
        /// <summary>
        /// Replaced wholesale on a full refresh and extended on an incremental fetch, so its order
        /// is the order of the server pages.
        /// </summary>
        private List<RemoteGalleryItem> _RemoteGalleryItems;
        /// <summary>
        /// Holds the server's nextCursor from the last successful fetch; null or empty means there
        /// is no further page to ask for.
        /// </summary>
        private string _RemoteGalleryItemCursor = null;

        /// <summary>
        /// Ids of remote items this user liked, kept in sync with the liked-items file after each
        /// successful like or unlike.
        /// </summary>
        private HashSet<string> _LikedRemoteGalleryItems;
        /// <summary>
        /// Ids of remote items this user flagged; an id already here makes FlagRemoteGalleryItem
        /// return true without contacting the server.
        /// </summary>
        private HashSet<string> _FlaggedRemoteGalleryItems;

        /// <summary>
        /// Every endpoint in this class is formed by appending segments to this value with
        /// Path.Combine, for example base/flag/{id} or base/{id}/location.
        /// </summary>
        private readonly string _GalleryBaseUrl;

        /// <summary>
        /// These two values build a fresh authenticator for every request; they are not stored
        /// anywhere else.
        /// </summary>
        private readonly string _WebServiceAccessId;
        private readonly string _WebServiceAccessSharedSecret;

        /// <summary>
        /// Media files and their ".meta" files live side by side here with the same base name,
        /// which is how saving, loading and deleting find one from the other.
        /// </summary>
        private readonly string _LocalGalleryDirectory;
        private readonly string _LikedRemoteGalleryItemsPath;
        private readonly string _FlaggedRemoteGalleryItemsPath;

        /// <summary>
        /// Starts with an instance so that cancelling before any upload has a source to call. Each
        /// upload swaps in a new one, so cancelling reaches only the most recent upload.
        /// </summary>
        private CancellationTokenSource _UploadCancellationTokenSource = new CancellationTokenSource();

        private const int RemoteGalleryPagingSize = 40;
        #endregion

        #region Constructor
        /// <summary>
        /// Fields must be set before the three Load calls at the end, because those read the paths
        /// and add into the collections created here.
        /// </summary>
        public GalleryManager(AuthenticationManager authManager, 
                              string webServiceAccessId, 
                              string webServiceSharedSecret,
                              string localGalleryDirectory)
        {
            // The base URL comes from a shared constant plus the "gallery" segment.
            _GalleryBaseUrl = Path.Combine(SportsBallConstants.ApiBaseUrl, "gallery");

            _AuthManager = authManager;

            // Set up access to web service
            _WebServiceAccessId = webServiceAccessId;
            _WebServiceAccessSharedSecret = webServiceSharedSecret;

            // Create the local gallery directory if required
            _LocalGalleryDirectory = localGalleryDirectory;
            // The liked and flagged files live in the offline data directory rather than the
            // gallery directory, so deleting local gallery files never touches them.
            _LikedRemoteGalleryItemsPath = Path.Combine(FileSystemUtils.GetOfflineDataDir(),
                                                        "LikedRemoteGalleryItems.dat");
            _FlaggedRemoteGalleryItemsPath = Path.Combine(FileSystemUtils.GetOfflineDataDir(),
                                                        "FlaggedRemoteGalleryItems.dat");

            // The collections are created before loading. The liked and flagged loaders return
            // early when their file is missing, which leaves these empty sets in place.
            _LocalGalleryItems = new List<LocalGalleryItem>();
            _RemoteGalleryItems = new List<RemoteGalleryItem>();
            _LikedRemoteGalleryItems = new HashSet<string>();
            _FlaggedRemoteGalleryItems = new HashSet<string>();

            // The directory has to exist before LoadLocalGallery enumerates it, because
            // enumerating a missing directory throws.
            if (!Directory.Exists(_LocalGalleryDirectory))
            {
                Directory.CreateDirectory(_LocalGalleryDirectory);
            }
            // Runs synchronously in the constructor, so construction time grows with the number of
            // ".meta" files.
            LoadLocalGallery();
            LoadLikedRemoteGalleryItems();
            LoadFlaggedRemoteGalleryItems();
        }
        #endregion

        #region Gallery Operations
        // Local gallery
        public LocalGalleryItem AddLocalGalleryItem(GalleryMediaType mediaType, 
                                                    string mediaFilePath,
                                                    List<string> maskIds,
                                                    string teamId)
        {
            // One UTC timestamp serves as both the stored file name and DateCreated, so the two
            // always agree.
            DateTime dateTime = DateTime.UtcNow;
            // The "u" pattern gives the form yyyy-MM-dd HH:mm:ssZ. Replacing the space and the
            // colons with '-' yields yyyy-MM-dd-HH-mm-ssZ, which has no characters that file names
            // reject. Two items added within the same second get the same name, and the second
            // copy then fails.
            string dateTimeFileName = dateTime.ToString("u").Replace(' ', '-').Replace(':', '-');
            // Only the source extension is kept. A source ending in ".mp4" becomes the timestamp
            // name plus ".mp4", and its metadata later becomes the same name with ".meta".
            string localFilePath = Path.Combine(_LocalGalleryDirectory, dateTimeFileName + Path.GetExtension(mediaFilePath));

            try
            {
                // File.Copy without the overwrite flag throws when the target already exists. The
                // source file is left where it was.
                File.Copy(mediaFilePath, localFilePath);
            }
            catch (System.Exception e)
            {
                // On a copy failure nothing is saved or listed, and the caller gets null.
                Log.ForContext("TAG", TAG).Error(e, "Failed to copy local gallery media into gallery directory");
                return null;
            }

            // Url is a file URI pointing at the copy in the gallery directory. ID and IsPublished
            // keep their defaults until an upload succeeds.
            LocalGalleryItem newItem = new LocalGalleryItem()
            {
                MediaType = mediaType,
                DateCreated = dateTime,
                Url = new Uri(localFilePath),
                Team = teamId,
                MaskIds = maskIds
            };

            // If the ".meta" cannot be written, the item is not listed and null is returned. The
            // copied media has no ".meta" beside it, so LoadLocalGallery will not pick it up on a
            // later start.
            if ( !SaveLocalGalleryItem(newItem, localFilePath) )
            {
                return null;
            }

            // Inserting at index 0 keeps the newest item first in the live list.
            _LocalGalleryItems.Insert(0, newItem);

            return newItem;
        }

        /// <summary>
        /// Passes straight through to the auth manager; no state is kept here.
        /// </summary>
        public bool HasUserBeenPromptedForAge()
        {
            return _AuthManager.HasUserBeenPromptedForAge();
        }

        /// <summary>
        /// Answers from the in-memory liked set only, without asking the server.
        /// </summary>
        public bool HasUserLikedRemoteGalleryItem(RemoteGalleryItem galleryItem)
        {
            return _LikedRemoteGalleryItems.Contains(galleryItem.id);
        }

        /// <summary>
        /// Answers from the in-memory flagged set only, which LoadFlaggedRemoteGalleryItems filled
        /// at construction.
        /// </summary>
        public bool HasUserFlaggedRemoteGalleryItem(RemoteGalleryItem galleryItem)
        {
            return _FlaggedRemoteGalleryItems.Contains(galleryItem.id);
        }

        /// <summary>
        /// The age rule lives in the auth manager. Upload, show, hide and location calls consult it
        /// and throw when it is false.
        /// </summary>
        public bool IsUserOldEnoughToShare()
        {
            return _AuthManager.IsUserOldEnough();
        }

        // Public gallery
        async public Task<bool> UploadToPublicGallery(LocalGalleryItem galleryItem, 
            bool privacy = true)
        {
            // Stays false unless a 200 response with a parseable body has stored the server id on
            // the item.
            bool success = false;

            // These checks run before the try block, so they reach the caller as exceptions
            // instead of a false result.
            if (null == galleryItem)
            {
                throw new System.NullReferenceException("galleryItem is null");
            }
            if (String.IsNullOrEmpty(galleryItem.Team))
            {
                throw new System.NullReferenceException("teamCode is themeId");
            }
            if (!IsUserOldEnoughToShare())
            {
                throw new System.InvalidOperationException("User is not old enough to share");
            }
            // An empty user id stops the upload because the request sends it as "userId".
            if (String.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new System.InvalidOperationException("User has not been authenticated") ;
            }

            try
            {
                string url = _GalleryBaseUrl;
                var client = new RestClient(url);
                // AbsolutePath of the file URI is used as the local path, both for the multipart
                // file and for rewriting the ".meta" beside it.
                string filePath = galleryItem.Url.AbsolutePath;
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                RestRequest request = new RestRequest(Method.POST);
                // Forces multipart encoding, so the file part and the plain parameters travel in
                // one form body.
                request.AlwaysMultipartFormData = true;
                request.AddFile("upload", filePath);
                request.AddParameter("name", Path.GetFileName(filePath));
                // The mask ids are sent comma-joined, so ["a","b"] becomes "a,b". A null MaskIds
                // list makes String.Join throw, which the catch below logs, and the method returns
                // false.
                request.AddParameter("masks", String.Join(",", galleryItem.MaskIds));
                request.AddParameter("teamId", galleryItem.Team);
                request.AddParameter("userId", _AuthManager.UserFacebookId);
                // The bool is sent in its string form, "True" or "False".
                request.AddParameter("privacy", privacy);
                // A fresh source per upload ties CancelUploadToPublicGallery to this request only.
                // The previous source is simply replaced.
                _UploadCancellationTokenSource = new CancellationTokenSource();
                IRestResponse response = await client.ExecuteTaskAsync(request, _UploadCancellationTokenSource.Token);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    // JObject.Parse throws on content that is not a JSON object. That lands in the
                    // catch below and yields false.
                    JObject jsonResponse = JObject.Parse(response.Content);
                    if (null != jsonResponse)
                    {
                        // The server's "_id" becomes the item's ID. If the field is absent, the
                        // indexer gives null and the ToString call throws into the catch.
                        JToken uploadItemId = jsonResponse["_id"];
                        string uploadItemIdStr = uploadItemId.ToString();
                        // ID and IsPublished are what show, hide, location and remote delete later
                        // rely on, so they are written back into the ".meta" file next.
                        galleryItem.ID = uploadItemIdStr;
                        galleryItem.IsPublished = true;

                        // Rewrites the ".meta" beside the uploaded file, so a restart still knows
                        // the item is published and what its server id is.
                        SaveLocalGalleryItem(galleryItem, filePath);

                        Log.ForContext("TAG", TAG).Information("Gallery item upload succeeded");
                        success = true;
                    }
                    else 
                    {
                        Log.ForContext("TAG", TAG).Error("Server response from gallery upload is null");
                    }
                }
                else
                {
                    // A transport-level failure carries an exception. Otherwise the library
                    // message is used, falling back to the status description.
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException, 
                                         "Response exception uploading gallery item to public gallery");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? 
                                         $"Error uploading gallery item to public gallery, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception uploading gallery item to public gallery");
            }
            return success;
        }

        async public Task<bool> ShowToPublicGallery(LocalGalleryItem galleryItem, 
            bool privacy = true)
        {
            // Republishes an item that already has a server ID, by POSTing to base/{ID}/show.
            // Unlike upload, it sends no file.
            bool success = false;

            if (null == galleryItem)
            {
                throw new System.NullReferenceException("galleryItem is null");
            }
            // A missing ID means the item was never uploaded, so there is nothing on the server to
            // show.
            if (String.IsNullOrEmpty(galleryItem.ID))
            {
                throw new System.NullReferenceException("galleryItem id is null");
            }
            if (!IsUserOldEnoughToShare())
            {
                throw new System.InvalidOperationException("User is not old enough to share");
            }
            if (String.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new System.InvalidOperationException("User has not been authenticated") ;
            }

            try
            {
                // For ID "abc" the URL becomes base/abc/show.
                string url = Path.Combine(_GalleryBaseUrl, galleryItem.ID, "show");
                var client = new RestClient(url);
                string filePath = galleryItem.Url.AbsolutePath;
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                RestRequest request = new RestRequest(Method.POST);
                // Sent as a JSON body with privacy as "True" or "False". This request uses no
                // cancellation token, so CancelUploadToPublicGallery does not affect it.
                request.AddJsonBody(new Dictionary<string, string>
                {
                    { "userId", _AuthManager.UserFacebookId },
                    { "privacy", privacy.ToString() },
                });
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    // Only the local flag changes; the ".meta" is rewritten so the published state
                    // survives a restart.
                    galleryItem.IsPublished = true;

                    SaveLocalGalleryItem(galleryItem, filePath);

                    Log.ForContext("TAG", TAG).Information("Gallery item shared succeeded");
                    success = true;
                }
                else
                {
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException, 
                            "Response exception sharing gallery item to public gallery");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? 
                            $"Error sharing gallery item to public gallery, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception sharing gallery item to public gallery");
            }
            return success;
        }

        /// <summary>
        /// Cancels the source created by the latest UploadToPublicGallery. With no upload yet, it
        /// cancels the initial unused source.
        /// </summary>
        public void CancelUploadToPublicGallery()
        {
            _UploadCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Returns true when a page was applied, or when paging is requested but no cursor remains.
        /// A full refresh ignores the cursor and replaces the list, while paging appends the page
        /// that starts at the cursor.
        /// </summary>
        async public Task<bool> GetRemoteGallery(bool fullRefresh, string tagId, string teamId = null)
        {
            bool success = false;

            try
            {
                string url = _GalleryBaseUrl;
                var client = new RestClient(url);
                RestRequest request = new RestRequest(Method.GET);

                // if a tag is specified then filter by it
                if(tagId != null) {
                    request.AddParameter("tag", tagId);
                }

                // if a teamId is specified then filter by it
                if(teamId != null) {
                    request.AddParameter("teamId", teamId);
                }

                // Add locale
                string locale = IMWebServiceUtils.GetLocale();
                // The locale is always sent, so the server can localize the items it returns.
                request.AddQueryParameter("locale", locale);

                // Paging the remote gallery
                if ( !fullRefresh )
                {
                    // An empty cursor means the previous page was the last one, so the method
                    // reports success without making a request.
                    if (String.IsNullOrEmpty(RemoteGalleryItemCursor))
                    {
                        return true;
                    }
                    // The cursor from the last response is sent as "from" to ask for the page that
                    // follows it.
                    request.AddParameter("from", RemoteGalleryItemCursor);
                }

                // Add authentication token
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    // Empty or invalid content makes the deserialized result null or throws.
                    // Either way the catch logs it and false is returned.
                    GalleryModel result = JsonConvert.DeserializeObject<GalleryModel>(response.Content);
                    List<RemoteGalleryItem> newItems = result.items;
                    // The cursor is replaced before the list changes. A null nextCursor therefore
                    // makes the next incremental fetch return true immediately.
                    RemoteGalleryItemCursor = result.nextCursor;
                    if (fullRefresh)
                    {
                        // Replacing the list drops every page fetched before; callers holding the
                        // old list keep the old items.
                        _RemoteGalleryItems = newItems;
                    }
                    else
                    {
                        // Items are appended without any duplicate check, so a page already
                        // fetched would appear twice.
                        _RemoteGalleryItems.AddRange(newItems);
                    }
                    success = true;
                }
                else
                {
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException,
                            "Response exception downloading public gallery");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? 
                            $"Error downloading public gallery, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception downloading gallery");
            }
            return success;
        }

        async public Task<bool> LikeRemoteGalleryItem(bool unlike, RemoteGalleryItem galleryItem)
        {
            // Reads galleryItem.id before the try block, so a null item throws here instead of
            // returning false.
            Log.ForContext("TAG", TAG).Debug("Like {id}", galleryItem.id);
            bool success = false;

            try
            {
                string likeUrl = _GalleryBaseUrl;
                // The operation names a path segment, giving base/like/{id} or base/unlike/{id}.
                string operation = unlike ? "unlike" : "like";
                string url = Path.Combine(likeUrl, operation, galleryItem.id);
                var client = new RestClient(url);
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                // A PUT whose JSON body carries only the user id.
                RestRequest request = new RestRequest(Method.PUT);
                request.AddJsonBody(new Dictionary<string, string>
                {
                    { "userId", _AuthManager.UserFacebookId },
                });
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    Log.ForContext("TAG", TAG).Information("Like gallery item succeeded");
                    // The local count and the liked set follow each successful call. The liked set
                    // is not consulted first, so two successful likes raise the count by two.
                    if (unlike)
                    {
                        galleryItem.likes--;
                        _LikedRemoteGalleryItems.Remove(galleryItem.id);
                    }
                    else
                    {
                        galleryItem.likes++;
                        _LikedRemoteGalleryItems.Add(galleryItem.id);
                    }
                    // Writing the whole set to disk after each change keeps the file equal to the
                    // in-memory set.
                    SaveLikedRemoteGalleryItems();
                    success = true;
                }
                else
                {
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException,
                            "Response exception like item to public gallery");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? $"Error like item to public gallery, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception like gallery item to public gallery");
            }
            return success;
        }

        async public Task<bool> FlagRemoteGalleryItem(RemoteGalleryItem galleryItem)
        {
            Log.ForContext("TAG", TAG).Debug("Flag {id}", galleryItem.id);
            bool success = false;

            // An id already in the flagged set returns true with no request, so each item is
            // flagged at most once per device.
            if(_FlaggedRemoteGalleryItems.Contains(galleryItem.id))
            {
                Log.ForContext("TAG", TAG).Information("Flag gallery item already flagged");
                return true;
            }

            try
            {
                // Produces base/flag/{id}, sent as a PUT with the user id.
                string url = Path.Combine(_GalleryBaseUrl, "flag", galleryItem.id);
                var client = new RestClient(url);
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                RestRequest request = new RestRequest(Method.PUT);
                request.AddJsonBody(new Dictionary<string, string>
                {
                    { "userId", _AuthManager.UserFacebookId },
                });
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    Log.ForContext("TAG", TAG).Information("Flag gallery item succeeded");
                    success = true;
                    // The id is recorded only after the server accepts the flag, so a failed call
                    // can be retried.
                    _FlaggedRemoteGalleryItems.Add(galleryItem.id);
                    SaveFlaggedRemoteGalleryItems();
                }
                else
                {
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException,
                            "Response exception Flag item to public gallery");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? $"Error flag item to public gallery, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception flag gallery item to public gallery");
            }
            return success;
        }

        async public Task<bool> DeleteLocalGalleryItem(LocalGalleryItem galleryItem)
        {
            // The null check runs first, so the later ID tests can read the item.
            if (null == galleryItem)
            {
                throw new System.NullReferenceException("galleryItem is null");
            }
            // A never-published item (no ID) is deleted on the device alone, which needs no team,
            // age or sign-in.
            if (!String.IsNullOrEmpty(galleryItem.ID) && String.IsNullOrEmpty(galleryItem.Team))
            {
                throw new System.NullReferenceException("teamCode is themeId");
            }
            // These checks apply only when the item has a server ID, since only that branch sends
            // a request.
            if (!String.IsNullOrEmpty(galleryItem.ID) && !IsUserOldEnoughToShare())
            {
                throw new System.InvalidOperationException("User is not old enough to delete");
            }
            if (!String.IsNullOrEmpty(galleryItem.ID) && String.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new System.InvalidOperationException("User has not been authenticated") ;
            }

            bool success = false;

            // If this gallery is local (not from remote server) then just delete on device
            if(String.IsNullOrEmpty(galleryItem.ID))
            {
                // A never-uploaded item only loses its two files and its list entry.
                success = DeleteLocalGalleryItemOnDevice(galleryItem);
            }
            else
            {
                try
                {
                    // Sends DELETE to base/{ID} with the user id. The local files are removed only
                    // after a 200 response, so a failed server delete leaves the item intact on
                    // the device.
                    string url = Path.Combine(_GalleryBaseUrl, galleryItem.ID);
                    var client = new RestClient(url);
                    var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                    client.Authenticator = authenticator;
                    RestRequest request = new RestRequest(Method.DELETE);
                    request.AddJsonBody(new Dictionary<string, string>
                    {
                        { "userId", _AuthManager.UserFacebookId },
                    });
                    IRestResponse response = await client.ExecuteTaskAsync(request);
                    if (HttpStatusCode.OK == response.StatusCode)
                    {
                        success = DeleteLocalGalleryItemOnDevice(galleryItem);
                    }
                    else
                    {
                        if (null != response.ErrorException)
                        {
                            Log.ForContext("TAG", TAG).Error(response.ErrorException,
                                "Response exception delete gallery item from public gallery");
                        }
                        else
                        {
                            string message = response.ErrorMessage ?? $"Error deleting gallery item from public gallery, status code = {response.StatusDescription}";
                            Log.ForContext("TAG", TAG).Error(message);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Log.ForContext("TAG", TAG).Error(e, "Unknown exception deleting gallery item from public gallery");
                }
            }
            return success;
        }

        async public Task<bool> HideFromPublicGallery(LocalGalleryItem galleryItem)
        {
            // Removes the item from the public gallery while keeping the device copy, by sending
            // the same DELETE request as a remote delete.
            if (null == galleryItem)
            {
                throw new System.NullReferenceException("galleryItem is null");
            }
            if (String.IsNullOrEmpty(galleryItem.ID))
            {
                throw new System.NullReferenceException("galleryItem id is null");
            }
            if (!IsUserOldEnoughToShare())
            {
                throw new System.InvalidOperationException("User is not old enough to delete");
            }
            if (String.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new System.InvalidOperationException("User has not been authenticated") ;
            }

            bool success = false;

            try
            {
                string url = Path.Combine(_GalleryBaseUrl, galleryItem.ID);
                var client = new RestClient(url);
                string filePath = galleryItem.Url.AbsolutePath;
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                RestRequest request = new RestRequest(Method.DELETE);
                request.AddJsonBody(new Dictionary<string, string>
                {
                    { "userId", _AuthManager.UserFacebookId },
                });
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    // Unlike DeleteLocalGalleryItem, the files stay. Only IsPublished is cleared
                    // and saved to ".meta", and the ID is kept, so ShowToPublicGallery can
                    // republish the item later.
                    galleryItem.IsPublished = false;

                    SaveLocalGalleryItem(galleryItem, filePath);

                    success = true;
                }
                else
                {
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException,
                            "Response exception delete gallery item from public gallery");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? $"Error deleting gallery item from public gallery, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception deleting gallery item from public gallery");
            }

            return success;
        }

        async public Task<bool> UpdateLocation(LocalGalleryItem galleryItem, 
            Dictionary<string, string> geoLocationData, bool privacy = true)
        {
            // Changes no local state; the result only reports whether the server accepted the
            // location.
            bool success = false;

            if (null == galleryItem)
            {
                throw new System.NullReferenceException("galleryItem is null");
            }
            if (String.IsNullOrEmpty(galleryItem.ID))
            {
                throw new System.NullReferenceException("galleryItem id is null");
            }
            if (!IsUserOldEnoughToShare())
            {
                throw new System.InvalidOperationException("User is not old enough to delete");
            }
            if (String.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new System.InvalidOperationException("User has not been authenticated") ;
            }

            Log.ForContext("TAG", TAG).Debug("UpdateLocation {id}", galleryItem.ID);

            try
            {
                // For ID "abc" the URL becomes base/abc/location.
                string url = Path.Combine(_GalleryBaseUrl, galleryItem.ID, "location");
                var client = new RestClient(url);
                var authenticator = new IMAuthenticator(_WebServiceAccessId, _WebServiceAccessSharedSecret);
                client.Authenticator = authenticator;
                RestRequest request = new RestRequest(Method.POST);
                // The dictionary must hold the exact keys "Longitude" and "Latitude". A missing
                // key or a null dictionary throws inside the try and yields false.
                request.AddJsonBody(new Dictionary<string, string>
                {
                    { "userId", _AuthManager.UserFacebookId },
                    { "longitude", geoLocationData["Longitude"] },
                    { "latitude", geoLocationData["Latitude"] },
                    { "privacy", privacy.ToString() },
                });
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    Log.ForContext("TAG", TAG).Information("Gallery item update location succeeded");
                    success = true;
                }
                else
                {
                    if (null != response.ErrorException)
                    {
                        Log.ForContext("TAG", TAG).Error(response.ErrorException,
                            "Response exception update gallery item location");
                    }
                    else
                    {
                        string message = response.ErrorMessage ?? $"Error updating gallery item location, status code = {response.StatusDescription}";
                        Log.ForContext("TAG", TAG).Error(message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception updating gallery item location");
            }
            return success;
        }
        #endregion

        #region Gallery Accessors
        /// <summary>
        /// Returns the live list, so changes made here by add, load and delete show through to
        /// callers that hold it.
        /// </summary>
        public List<LocalGalleryItem> LocalGalleryItems
        {
            get { return _LocalGalleryItems; }
        }

        public List<RemoteGalleryItem> RemoteGalleryItems
        {
            get { return _RemoteGalleryItems; }
            private set { _RemoteGalleryItems = value; }
        }

        /// <summary>
        /// Written only through the private setter by GetRemoteGallery. Callers can read it to tell
        /// whether another page exists.
        /// </summary>
        public string RemoteGalleryItemCursor
        {
            get { return _RemoteGalleryItemCursor; }
            private set { _RemoteGalleryItemCursor = value; }
        }

        public GallerySortOrder SortOrder { get; set; }
        #endregion

        #region Utility Functions
        /// <summary>
        /// Reads every ".meta" file in the gallery directory and keeps only items whose media file
        /// is still present.
        /// </summary>
        private void LoadLocalGallery()
        {
            // The enumeration is copied into a list before any file is read.
            List<string> pathList = new List<string>(Directory.EnumerateFiles(_LocalGalleryDirectory, "*.meta"));
            foreach (string path in pathList)
            {
                // Each file has its own try block, so one unreadable ".meta" is logged and skipped
                // without stopping the rest.
                try
                {
                    var formatter = new BinaryFormatter();
                    LocalGalleryItem savedItem;
                    using (var readStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        savedItem = (LocalGalleryItem)formatter.Deserialize(readStream);
                    }
                    // The media path is rebuilt from the stored file name inside the current
                    // directory. A ".meta" written when the directory lived at another absolute
                    // path still resolves.
                    string correctPath = Path.Combine(_LocalGalleryDirectory, Path.GetFileName(savedItem.Url.AbsolutePath));
                    savedItem.Url = new Uri(correctPath);
                    // A ".meta" whose media file is gone is skipped, not deleted, so it will be
                    // read again on the next start.
                    if (!File.Exists(correctPath))
                    {
                        Log.ForContext("TAG", TAG).Warning("Couldn't find media file for local gallery item {FileName} when deserializing. Skipping.", Path.GetFileName(correctPath));
                        continue;
                    }
                    // Inserting at 0 reverses the enumeration order, which the file system does
                    // not promise to sort.
                    _LocalGalleryItems.Insert(0, savedItem);
                }
                catch (System.Exception e)
                {
                    Log.ForContext("TAG", TAG).Error(e, "Failed to deserialize gallery item");
                }
            }
        }

        /// <summary>
        /// Writes or overwrites the ".meta" beside the media file and returns false instead of
        /// throwing on any failure.
        /// </summary>
        private bool SaveLocalGalleryItem(LocalGalleryItem galleryItem, string mediaFilePath)
        {
            try
            {
                // "name.mp4" becomes "name.meta", the same name LoadLocalGallery and
                // DeleteLocalGalleryItemOnDevice derive.
                string path = Path.ChangeExtension(mediaFilePath, "meta");
                IFormatter formatter = new BinaryFormatter();
                // FileMode.Create truncates an existing ".meta", so each save fully replaces the
                // earlier state of the item.
                using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    formatter.Serialize(stream, galleryItem);
                }
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Failed to serialize gallery item");
                return false;
            }

            return true;
        }

        private void LoadLikedRemoteGalleryItems()
        {
            // A missing file leaves the empty set from the constructor, which is the normal case
            // before any like.
            if(!File.Exists(_LikedRemoteGalleryItemsPath))
            {
                return;
            }

            try
            {
                using (var readStream = new FileStream(_LikedRemoteGalleryItemsPath, FileMode.Open, FileAccess.Read,
                    FileShare.Read))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Replaces the set object wholesale. On a read failure the empty set stays and
                    // the error is only logged.
                    _LikedRemoteGalleryItems = (HashSet<string>)formatter.Deserialize(readStream);
                }
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Failed to load liked remote gallery items");
            }
        }

        private void SaveLikedRemoteGalleryItems()
        {
            try
            {
                // FileMode.Create truncates the file, so it always holds exactly the current set.
                using (Stream fileStream = File.Open(_LikedRemoteGalleryItemsPath, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fileStream, _LikedRemoteGalleryItems);
                }
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Failed to save liked remote gallery items");
            }
        }

        private void LoadFlaggedRemoteGalleryItems()
        {
            // Same pattern as the liked ids: a missing file leaves the constructor's empty set.
            if(!File.Exists(_FlaggedRemoteGalleryItemsPath))
            {
                return;
            }

            try
            {
                using (var readStream = new FileStream(_FlaggedRemoteGalleryItemsPath, FileMode.Open, FileAccess.Read,
                    FileShare.Read))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // A successful read replaces the set object; a failed read keeps the empty one
                    // and logs.
                    _FlaggedRemoteGalleryItems = (HashSet<string>)formatter.Deserialize(readStream);
                }
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Failed to load flagged remote gallery items");
            }
        }

        private void SaveFlaggedRemoteGalleryItems()
        {
            try
            {
                // Truncates and rewrites the whole flagged set after each new flag.
                using (Stream fileStream = File.Open(_FlaggedRemoteGalleryItemsPath, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fileStream, _FlaggedRemoteGalleryItems);
                }
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Failed to save flagged remote gallery items");
            }
        }

        /// <summary>
        /// Removes the media file, its ".meta" and the list entry. Each file is deleted only if
        /// present, so an item with files already gone still returns true.
        /// </summary>
        public bool DeleteLocalGalleryItemOnDevice(LocalGalleryItem galleryItem)
        {
            try
            {
                // The path is rebuilt from the file name inside the gallery directory, the same
                // way LoadLocalGallery resolves it.
                string mediaPath = Path.Combine(_LocalGalleryDirectory, Path.GetFileName(galleryItem.Url.AbsolutePath));
                if (File.Exists(mediaPath))
                {
                    File.Delete(mediaPath);
                }
                string metaPath = Path.ChangeExtension(mediaPath, "meta");
                if (File.Exists(metaPath))
                {
                    File.Delete(metaPath);
                }
                // The list entry goes only after both deletes succeed. An exception leaves the
                // item listed and returns false.
                _LocalGalleryItems.Remove(galleryItem);
                return true;
            }
            catch (System.Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Failed to delete local gallery item on device");
            }
            return false;
        }
        #endregion
    }
    #endregion
}
