/*
 * Keeps the user's on-device gallery and a paged copy of the public gallery, and mirrors user
 * actions on both to a REST web service. Each local item is a media file copied into the gallery
 * directory plus a JSON .meta file with the same base name. The constructor rebuilds
 * LocalGalleryItems from those files and loads the liked and flagged id sets from their own JSON
 * files. Upload, show, hide, location and remote delete all need an authenticated, old-enough
 * user, and most of them rewrite the .meta file on success so the server ID and IsPublished flag
 * survive a restart. Remote items arrive through GetRemoteGallery, which either replaces the list
 * or appends the next page by cursor, while like and flag calls update and persist the local id
 * sets once the server answers OK. The network methods catch their own exceptions, log them and
 * report failure as false, whereas precondition failures are thrown before any request is sent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using SelreBex.MiscUtilsXamarin;
using Serilog;
using System.IO;
using RestSharp;
using SelreBex.IMWebServiceSupportXamarin;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Flurry.Analytics.Portable;

namespace SelreBex.DrabetixNCAAFShared
{
    /// <summary>
    /// Manage gallery metadata including loading and syncing with the web service.
    /// </summary>
    public class GalleryManager
    {
        // Private members
        private static readonly string TAG = "GalleryManager";
        /// <summary>
        /// Source of the token passed to the upload request. UploadToPublicGallery replaces it on
        /// each call, so CancelUploadToPublicGallery only reaches the most recent upload, and a
        /// cancel issued before any upload has no effect on later ones.
        /// </summary>
        private CancellationTokenSource _UploadCancellationTokenSource = new CancellationTokenSource();

        private AuthenticationManager _AuthManager;
        private DateTime _UserBirthdate;
        /// <summary>
        /// Ids of remote items the user has liked, persisted as a JSON array in
        /// LikedRemoteGalleryItems.dat. LikeRemoteGalleryItem keeps it in step with the server and
        /// HasUserLikedRemoteGalleryItem reads it.
        /// </summary>
        private HashSet<string> _LikedRemoteGalleryItems;
        /// <summary>
        /// Ids the user has flagged, persisted the same way. FlagRemoteGalleryItem sends no request
        /// for an id that is already in this set.
        /// </summary>
        private HashSet<string> _FlaggedRemoteGalleryItems;
        private readonly string _LocalGalleryDirectory;
        private readonly string _LikedRemoteGalleryItemsPath;
        private readonly string _FlaggedRemoteGalleryItemsPath;

        private const int RemoteGalleryPagingSize = 40;

        public GalleryManager(AuthenticationManager authManager)
        {
            // DateTime.MaxValue marks a birthdate that was never entered;
            // HasUserBeenPromptedForAge and IsUserOldEnoughToShare both depend on that sentinel.
            _UserBirthdate = PreferencesUtils.GetDateTimePreference("UserBirthdate", DateTime.MaxValue);
            _AuthManager = authManager;
            _LocalGalleryDirectory = DrabetixNCAAFSharedConstants.Constants.LocalGalleryDirectory;
            _LikedRemoteGalleryItemsPath = Path.Combine(FileSystemUtils.GetOfflineDataDir(), "LikedRemoteGalleryItems.dat");
            _FlaggedRemoteGalleryItemsPath = Path.Combine(FileSystemUtils.GetOfflineDataDir(), "FlaggedRemoteGalleryItems.dat");

            // The collections must exist before the loads below, which insert into them or fall
            // back to them.
            LocalGalleryItems = new List<LocalGalleryItem>();
            RemoteGalleryItems = new List<RemoteGalleryItem>();
            _LikedRemoteGalleryItems = new HashSet<string>();
            _FlaggedRemoteGalleryItems = new HashSet<string>();

            // The directory is created first because LoadLocalGallery enumerates it, and
            // enumerating a missing directory throws.
            if (!Directory.Exists(_LocalGalleryDirectory))
            {
                Directory.CreateDirectory(_LocalGalleryDirectory);
            }

            LoadLocalGallery();
            LoadLikedRemoteGalleryItems();
            LoadFlaggedRemoteGalleryItems();
        }

        #region Public Members

        /// <summary>
        /// Setting the birthdate also writes it to preferences, which the constructor reads back,
        /// so the age answer persists between runs.
        /// </summary>
        public DateTime UserBirthdate
        {
            get
            {
                return _UserBirthdate;
            }
            set
            {
                _UserBirthdate = value;
                PreferencesUtils.SetDateTimePreference("UserBirthdate", _UserBirthdate);
            }
        }

        public LocalGalleryItem AddLocalGalleryItem(GalleryMediaType mediaType, string mediaFilePath, List<string> maskIds, string teamId)
        {
            DateTime dateCreated = DateTime.UtcNow;
            // The "u" format gives yyyy-MM-dd HH:mm:ssZ in UTC. Replacing the space and colons
            // yields a file-system friendly name such as yyyy-MM-dd-HH-mm-ssZ, to which the source
            // file's extension is appended, so names have one-second resolution.
            string dateString = dateCreated.ToString("u").Replace(' ', '-').Replace(':', '-');
            string destinationFile = Path.Combine(_LocalGalleryDirectory, dateString + Path.GetExtension(mediaFilePath));

            try
            {
                // File.Copy does not overwrite. A second item created within the same second
                // therefore collides with the first, and that failure, like any other copy error,
                // is logged and null is returned.
                File.Copy(mediaFilePath, destinationFile);
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to copy local gallery media into gallery directory");
                return null;
            }

            LocalGalleryItem galleryItem = new LocalGalleryItem()
            {
                MediaType = mediaType,
                DateCreated = dateCreated,
                Url = new Uri(destinationFile),
                Team = teamId,
                MaskIds = maskIds
            };

            // The .meta file is written next to the copied media. If that write fails, null is
            // returned and the item is not added to the list, although the copied media file stays
            // in the directory.
            if (!SaveLocalGalleryItem(galleryItem, destinationFile))
            {
                return null;
            }

            // Inserting at index 0 keeps the newest item at the front of the list.
            LocalGalleryItems.Insert(0, galleryItem);
            return galleryItem;
        }

        public bool HasUserBeenPromptedForAge()
        {
            // True when age prompting is switched off, or when any birthdate other than the
            // MaxValue sentinel has been stored.
            return DrabetixNCAAFSharedConstants.Constants.SkipAgePrompt || UserBirthdate != DateTime.MaxValue;
        }

        public bool HasUserLikedRemoteGalleryItem(RemoteGalleryItem galleryItem)
        {
            // Membership test only; the set changes through LikeRemoteGalleryItem and the file it
            // saves, not through server data.
            return _LikedRemoteGalleryItems.Contains(galleryItem.id);
        }

        public bool HasUserFlaggedRemoteGalleryItem(RemoteGalleryItem galleryItem)
        {
            return _FlaggedRemoteGalleryItems.Contains(galleryItem.id);
        }

        public bool IsUserOldEnoughToShare()
        {
            // Old enough once the birthday that reaches the minimum age has come. While the
            // birthdate is still DateTime.MaxValue (year 9999), sharing is refused until a
            // birthdate is set, unless SkipAgePrompt is on.
            return DrabetixNCAAFSharedConstants.Constants.SkipAgePrompt || (UserBirthdate.Date <= DateTime.Today.AddYears(-DrabetixNCAAFSharedConstants.Constants.MinimumAgeForPublicGallery));
        }

        /// <summary>
        /// Posts the local media file as multipart form data, together with its mask ids, team and
        /// user id. On an OK reply the server's _id is stored as the item's ID and the .meta file
        /// is rewritten, and that ID is what later enables show, hide, location and remote delete.
        /// </summary>
        public async Task<bool> UploadToPublicGallery(LocalGalleryItem galleryItem)
        {
            bool success = false;

            // Each precondition failure below throws before any request is made; every later
            // failure is logged and reported as false.
            if (galleryItem == null)
            {
                throw new NullReferenceException("galleryItem is null");
            }
            if (string.IsNullOrEmpty(galleryItem.Team))
            {
                throw new NullReferenceException("teamCode is themeId");
            }
            if (!IsUserOldEnoughToShare())
            {
                throw new InvalidOperationException("User is not old enough to share");
            }
            // The user id sent with the request comes from AuthenticationManager, so an empty one
            // stops the call before anything is sent.
            if (string.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new InvalidOperationException("User has not been authenticated");
            }

            // posting to the public gallery
            try {
				var appconstants = DrabetixNCAAFSharedConstants.Constants;
				var url = appconstants.GalleryUrl;
				var keyid = appconstants.WebServicesAccessKeyId;
				var secret = appconstants.WebServicesAccessSharedSecret;
				var client = new RestClient(url);
				// AbsolutePath of the file Uri serves both as the path of the uploaded file and as
				// the base from which SaveLocalGalleryItem derives the .meta path.
				string fPath = galleryItem.Url.AbsolutePath;
				var authenticator = new IMAuthenticator(keyid, secret);
				client.Authenticator = authenticator;
				var request = new RestRequest(Method.POST);
				request.AlwaysMultipartFormData = true;
				request.AddFile("upload", fPath);
				request.AddParameter("name", Path.GetFileName(fPath));
				// Mask ids travel as one comma-separated value, so a list of "a" and "b" becomes
				// "a,b", and an empty list sends an empty string.
				request.AddParameter("masks",
									string.Join(",", galleryItem.MaskIds));
				request.AddParameter("teamId", galleryItem.Team);
				request.AddParameter("userId", _AuthManager.UserFacebookId);

				// A fresh source for each upload, so a cancel from an earlier upload does not
				// carry over. Cancelling this one leads to a false result, either through the
				// response or through the catch.
				_UploadCancellationTokenSource = new CancellationTokenSource();

				IRestResponse response = await client.ExecuteTaskAsync(request, _UploadCancellationTokenSource.Token);

				if (response.StatusCode == HttpStatusCode.OK)
				{
					var jresp = JObject.Parse(response.Content);
					if (jresp != null)
					{
						// A body with no _id gives null here, and the ToString call then throws
						// into the catch below, so the method returns false and the item is left
						// unchanged.
						var jlocatid = jresp["_id"];
						var locatid = jlocatid.ToString();
						galleryItem.ID = locatid;
                        galleryItem.IsPublished = true;
						// The result of this save is not checked. If the .meta rewrite fails the
						// upload is still reported as a success, and ID and IsPublished exist only
						// in memory until the next successful save.
						SaveLocalGalleryItem(galleryItem, fPath);
						Log.ForContext("TAG", TAG).Information("Gallery item upload succeeded");
						success = true;
					}
					else
					{
						Log.ForContext("TAG", TAG).Error("Server response from gallery upload is null");
					}
				}
				else if (response.ErrorException != null)
				{
					Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception uploading gallery item to public gallery");
				}
				else
				{
					// The status description is used only when RestSharp supplies no error
					// message.
					Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error uploading gallery item to public gallery, status code = " + response.StatusDescription);
				}
			}
			catch (Exception ex)
			{
				Log.ForContext("TAG", TAG).Error(ex, "Unknown exception uploading gallery item to public gallery");
			}

            return success;
        }

		/// <summary>
		/// Re-publishes an item that already has a server ID by posting the user id to the gallery
		/// URL with the ID and "show" appended. On OK it sets IsPublished and rewrites the .meta
		/// file. This request is not tied to the upload cancellation token.
		/// </summary>
		public async Task<bool> ShowToPublicGallery(LocalGalleryItem galleryItem)
		{
			bool success = false;

			if (galleryItem == null)
			{
				throw new NullReferenceException("galleryItem is null");
			}
			if (string.IsNullOrEmpty(galleryItem.ID))
			{
				throw new NullReferenceException("galleryItem id is null");
			}
			if (!IsUserOldEnoughToShare())
			{
				throw new InvalidOperationException("User is not old enough to share");
			}
			if (string.IsNullOrEmpty(_AuthManager.UserFacebookId))
			{
				throw new InvalidOperationException("User has not been authenticated");
			}

			try
			{
				var appconstants = DrabetixNCAAFSharedConstants.Constants;
				string baseUrl = appconstants.GalleryUrl;
				// The server ID and "show" are appended as path segments of the gallery URL.
				var serviceUrl = Path.Combine(baseUrl, galleryItem.ID, "show");
				var keyid = appconstants.WebServicesAccessKeyId;
				var secret = appconstants.WebServicesAccessSharedSecret;

				var client = new RestClient(serviceUrl);
				string fPath = galleryItem.Url.AbsolutePath;
				var authenticator = new IMAuthenticator(keyid, secret);
				client.Authenticator = authenticator;
				var request = new RestRequest(Method.POST);
				request.AddJsonBody(new Dictionary<string, string>
										{
											{ "userId", _AuthManager.UserFacebookId }
										});

				IRestResponse response = await client.ExecuteTaskAsync(request);

				if (response.StatusCode == HttpStatusCode.OK)
				{
                    galleryItem.IsPublished = true;
                    SaveLocalGalleryItem(galleryItem, fPath);
                    Log.ForContext("TAG", TAG).Information("Gallery item shared succeeded");
					success = true;
				}
				else if (response.ErrorException != null)
				{
					Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception sharing gallery item to public gallery");
				}
				else
				{
					Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error sharing gallery item to public gallery, status code = " + response.StatusDescription);
				}
			}
			catch (Exception ex)
			{
				Log.ForContext("TAG", TAG).Error(ex, "Unknown exception sharing gallery item to public gallery");
			}

			return success;
		}

		/// <summary>
		/// Cancels only the source created by the latest UploadToPublicGallery call; no other
		/// network method in this class uses it.
		/// </summary>
		public void CancelUploadToPublicGallery()
        {
            _UploadCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Gets all remote gallery items from the server.
        /// </summary>
        /// <returns>Success/failure flag</returns>
        public async Task<bool> GetRemoteGallery(bool fullRefresh, string tagId)
        {
            bool success = false;

            try
            {
                var appconstants = DrabetixNCAAFSharedConstants.Constants;
                var url = appconstants.GalleryUrl;
                var client = new RestClient(url);
                var request = new RestRequest(Method.GET);
                if (tagId != null)
                {
                    request.AddParameter("tag", tagId);
                }

                if (!fullRefresh)
                {
                    // If we don't have a cursor then we've run out of data
                    if (string.IsNullOrEmpty(RemoteGalleryItemCursor))
                    {
                        // Returning true without a request lets callers treat reaching the end as
                        // success. Before any full refresh the cursor is still null, so an
                        // incremental call at that point fetches nothing.
                        return true;
                    }

                    request.AddParameter("from", RemoteGalleryItemCursor);
                }

                var keyid = appconstants.WebServicesAccessKeyId;
                var secret = appconstants.WebServicesAccessSharedSecret;
                var authenticator = new IMAuthenticator(keyid, secret);
                client.Authenticator = authenticator;

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    GalleryModel galleryModel = JsonConvert.DeserializeObject<GalleryModel>(response.Content);
                    List<RemoteGalleryItem> galleryItems = galleryModel.items;
                    // The cursor is updated before the list. A null or empty nextCursor makes the
                    // next incremental call end without a request.
                    RemoteGalleryItemCursor = galleryModel.nextCursor;

                    if (fullRefresh)
                    {
                        // The list reference is replaced, so any code still holding the previous
                        // list keeps seeing the old items.
                        RemoteGalleryItems = galleryItems;
                    }
                    else
                    {
                        // Pages are appended in server order with no duplicate check.
                        RemoteGalleryItems.AddRange(galleryItems);
                    }
                    success = true;
                }
                else if (response.ErrorException != null)
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception downloading public gallery");
                }
                else
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error downloading public gallery, status code = " + response.StatusDescription);
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Unknown exception downloading gallery");
            }

            return success;
        }

        /// <summary>
        /// Sends a PUT to the like or unlike URL with the item id appended. On OK it changes the
        /// item's like count by one and updates the persisted liked set. The unlike flag selects
        /// both the endpoint and the direction of the local change: a count of 5 becomes 4 when
        /// unlike is true and 6 when it is false.
        /// </summary>
        public async Task<bool> LikeRemoteGalleryItem(bool unlike, RemoteGalleryItem galleryItem)
        {
            bool success = false;

            // galleryItem.id is read outside the try, so a null item throws to the caller instead
            // of producing false.
            Log.ForContext("TAG", TAG).Debug("Like {id}", galleryItem.id);

            try
            {
                var appconstants = DrabetixNCAAFSharedConstants.Constants;
                var baseUrl = unlike ? appconstants.GalleryUnlikeUrl : appconstants.GalleryLikeUrl;
                var serviceUrl = Path.Combine(baseUrl, galleryItem.id);
                var keyid = appconstants.WebServicesAccessKeyId;
                var secret = appconstants.WebServicesAccessSharedSecret;

                var client = new RestClient(serviceUrl);
                var authenticator = new IMAuthenticator(keyid, secret);
                client.Authenticator = authenticator;
                var request = new RestRequest(Method.PUT);
                request.AddJsonBody(new Dictionary<string, string>
                                        {
                                            { "userId", _AuthManager.UserFacebookId }
                                        });

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Log.ForContext("TAG", TAG).Information("Like gallery item succeeded");

                    // also update locally so we don't have to refresh everything if the service call completes very quickly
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

                    // The whole set is rewritten after every change. A failed save is only logged,
                    // so the call still returns true while the file lags behind memory.
                    SaveLikedRemoteGalleryItems();

                    success = true;
                }
                else if (response.ErrorException != null)
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception like item to public gallery");
                }
                else
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error like item to public gallery, status code = " + response.StatusDescription);
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Unknown exception like gallery item to public gallery");
            }

            return success;
        }

        /// <summary>
        /// Reports an item to the flag endpoint at most once per device. An id already in the
        /// flagged set returns true without a request; on OK the id is added and the set file is
        /// rewritten.
        /// </summary>
        public async Task<bool> FlagRemoteGalleryItem(RemoteGalleryItem galleryItem)
        {
            bool success = false;

            Log.ForContext("TAG", TAG).Debug("Flag {id}", galleryItem.id);
            // The same kind of null item as in LikeRemoteGalleryItem throws here, outside the try.
            if (_FlaggedRemoteGalleryItems.Contains(galleryItem.id))
            {
                Log.ForContext("TAG", TAG).Information("Flag gallery item already flagged");
                return true;
            }

            try
            {
                var appconstants = DrabetixNCAAFSharedConstants.Constants;
                var baseUrl = appconstants.GalleryFlagUrl;
                var serviceUrl = Path.Combine(baseUrl, galleryItem.id);
                var keyid = appconstants.WebServicesAccessKeyId;
                var secret = appconstants.WebServicesAccessSharedSecret;

                var client = new RestClient(serviceUrl);
                var authenticator = new IMAuthenticator(keyid, secret);
                client.Authenticator = authenticator;
                var request = new RestRequest(Method.PUT);
                request.AddJsonBody(new Dictionary<string, string>
                                        {
                                            { "userId", _AuthManager.UserFacebookId }
                                        });

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Log.ForContext("TAG", TAG).Information("Flag gallery item succeeded");
                    success = true;

                    _FlaggedRemoteGalleryItems.Add(galleryItem.id);
                    SaveFlaggedRemoteGalleryItems();
                }
                else if (response.ErrorException != null)
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception Flag item to public gallery");
                }
                else
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error flag item to public gallery, status code = " + response.StatusDescription);
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Unknown exception flag gallery item to public gallery");
            }

            return success;
        }

        /// <summary>
        /// Deletes an item wherever it exists. A never-published item is deleted only on the
        /// device. A published one is deleted on the server first and then on the device, but only
        /// after an OK reply, so a failed server call leaves the files and the list entry in place.
        /// </summary>
        public async Task<bool> DeleteLocalGalleryItem(LocalGalleryItem galleryItem)
        {
            bool success = false;  

            if (galleryItem == null)
            {
                throw new NullReferenceException("galleryItem is null");
            }
            // A never-published item (no ID) is deleted on the device alone, which needs no team,
            // age or sign-in.
            if (!string.IsNullOrEmpty(galleryItem.ID) && string.IsNullOrEmpty(galleryItem.Team))
            {
                throw new NullReferenceException("teamCode is themeId");
            }
            if (!string.IsNullOrEmpty(galleryItem.ID) && !IsUserOldEnoughToShare())
            {
                throw new InvalidOperationException("User is not old enough to delete");
            }
            if (!string.IsNullOrEmpty(galleryItem.ID) && string.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new InvalidOperationException("User has not been authenticated");
            }

            if (string.IsNullOrEmpty(galleryItem.ID))
            {
                success = DeleteLocalGalleryItemOnDevice(galleryItem);
                return success;
            }

            try {
                var appconstants = DrabetixNCAAFSharedConstants.Constants;
                var baseUrl = appconstants.GalleryUrl;
                var serviceUrl = Path.Combine(baseUrl, galleryItem.ID);
                var keyid = appconstants.WebServicesAccessKeyId;
                var secret = appconstants.WebServicesAccessSharedSecret;

                var client = new RestClient(serviceUrl);
                var authenticator = new IMAuthenticator(keyid, secret);
                client.Authenticator = authenticator;
                var request = new RestRequest(Method.DELETE);
                request.AddJsonBody(new Dictionary<string, string>
                                        {
                                            { "userId", _AuthManager.UserFacebookId }
                                        });

                // Reaching this point means the item has an ID and passed the team, age and
                // sign-in checks above.
                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Remove from device
                    success = DeleteLocalGalleryItemOnDevice(galleryItem);
                }
                else if (response.ErrorException != null)
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception delete gallery item from public gallery");
                }
                else
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error deleting gallery item from public gallery, status code = " + response.StatusDescription);
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Unknown exception deleting gallery item from public gallery");
            }

            return success;
		}

		/// <summary>
		/// Sends the same DELETE request as DeleteLocalGalleryItem, but keeps the media file and
		/// the list entry, clears IsPublished and rewrites the .meta file. The ID is not cleared,
		/// so ShowToPublicGallery's ID check still passes for this item afterwards.
		/// </summary>
		public async Task<bool> HideFromPublicGallery(LocalGalleryItem galleryItem)
		{
			bool success = false;

			if (galleryItem == null)
			{
				throw new NullReferenceException("galleryItem is null");
			}
            if (string.IsNullOrEmpty(galleryItem.ID))
			{
				throw new NullReferenceException("galleryItem id is null");
			}
			if (!IsUserOldEnoughToShare())
			{
				throw new InvalidOperationException("User is not old enough to delete");
			}
			if (string.IsNullOrEmpty(_AuthManager.UserFacebookId))
			{
				throw new InvalidOperationException("User has not been authenticated");
			}

			try
			{
				var appconstants = DrabetixNCAAFSharedConstants.Constants;
				var baseUrl = appconstants.GalleryUrl;
				var serviceUrl = Path.Combine(baseUrl, galleryItem.ID);
				var keyid = appconstants.WebServicesAccessKeyId;
				var secret = appconstants.WebServicesAccessSharedSecret;
				string fPath = galleryItem.Url.AbsolutePath;

				var client = new RestClient(serviceUrl);
				var authenticator = new IMAuthenticator(keyid, secret);
				client.Authenticator = authenticator;
				var request = new RestRequest(Method.DELETE);
				request.AddJsonBody(new Dictionary<string, string>
										{
					                        { "userId", _AuthManager.UserFacebookId }
										});

				IRestResponse response = await client.ExecuteTaskAsync(request);

				if (response.StatusCode == HttpStatusCode.OK)
				{
                    // Only the local flag changes here; the item stays in LocalGalleryItems.
                    galleryItem.IsPublished = false;
                    SaveLocalGalleryItem(galleryItem, fPath);
					success = true;
				}
				else if (response.ErrorException != null)
				{
					Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception delete gallery item from public gallery");
				}
				else
				{
					Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error deleting gallery item from public gallery, status code = " + response.StatusDescription);
				}
			}
			catch (Exception ex)
			{
				Log.ForContext("TAG", TAG).Error(ex, "Unknown exception deleting gallery item from public gallery");
			}

			return success;
		}

        /// <summary>
        /// Posts the current longitude and latitude, as strings taken from
        /// ApplicationManager.Instance.GeoLocationData, to the gallery URL with the ID and
        /// "location" appended. Nothing is stored locally when the call succeeds.
        /// </summary>
        public async Task<bool> UpdateLocation(LocalGalleryItem galleryItem)
        {
            bool success = false;

            if (galleryItem == null)
            {
                throw new NullReferenceException("galleryItem is null");
            }
            if (string.IsNullOrEmpty(galleryItem.ID))
            {
                throw new NullReferenceException("galleryItem id is null");
            }
            if (!IsUserOldEnoughToShare())
            {
                throw new InvalidOperationException("User is not old enough to delete");
            }
            if (string.IsNullOrEmpty(_AuthManager.UserFacebookId))
            {
                throw new InvalidOperationException("User has not been authenticated");
            }

            Log.ForContext("TAG", TAG).Debug("UpdateLocation {id}", galleryItem.ID);

            try
            {
                var appconstants = DrabetixNCAAFSharedConstants.Constants;
                var baseUrl = appconstants.GalleryUrl;
                var serviceUrl = Path.Combine(baseUrl, galleryItem.ID, "location");
                var keyid = appconstants.WebServicesAccessKeyId;
                var secret = appconstants.WebServicesAccessSharedSecret;

                var client = new RestClient(serviceUrl);
                var authenticator = new IMAuthenticator(keyid, secret);
                client.Authenticator = authenticator;
                var request = new RestRequest(Method.POST);
                request.AddJsonBody(new Dictionary<string, string>
                                        {
                                            { "userId", _AuthManager.UserFacebookId },
                                            { "longitude", ApplicationManager.Instance.GeoLocationData["Longitude"] },
                                            { "latitude", ApplicationManager.Instance.GeoLocationData["Latitude"] }
                                        });

                IRestResponse response = await client.ExecuteTaskAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Log.ForContext("TAG", TAG).Information("Gallery item update location succeeded");
                    success = true;
                }
                else if (response.ErrorException != null)
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception update gallery item location");
                }
                else
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorMessage ?? "Error updating gallery item location, status code = " + response.StatusDescription);
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Unknown exception updating gallery item location");
            }

            return success;
        }

        #endregion

        /// <summary>
        /// Rebuilds LocalGalleryItems from every .meta file in the gallery directory. A file that
        /// fails to read or parse is logged and skipped, and the remaining files still load.
        /// </summary>
        private void LoadLocalGallery()
        {
            List<string> galleryMediaItems = new List<string>(Directory.EnumerateFiles(_LocalGalleryDirectory, "*.meta"));
            foreach (string item in galleryMediaItems)
            {
                try
                {
                    LocalGalleryItem galleryItem;
                    using (StreamReader file = new StreamReader(new FileStream(item, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        galleryItem = JsonConvert.DeserializeObject<LocalGalleryItem>(file.ReadToEnd());
                    }

                    // The gallery dir may have changed on app upgrade so we need to reset the url every time
                    string url = Path.Combine(_LocalGalleryDirectory, Path.GetFileName(galleryItem.Url.AbsolutePath));
                    // Only the file name of the saved path is kept: a stored Url ending in
                    // old/X.jpg becomes the current gallery directory joined with X.jpg.
                    galleryItem.Url = new Uri(url);

                    // An item whose media file is missing is left out of the list. Its .meta file
                    // stays on disk and is skipped again on every load.
                    if (!File.Exists(url))
                    {
                        Log.ForContext("TAG", TAG).Warning("Couldn't find media file for local gallery item {FileName} when deserializing. Skipping.", Path.GetFileName(url));
                        continue;
                    }

                    // Inserting at 0 reverses the enumeration order. Directory.EnumerateFiles
                    // promises no particular order, so the loaded list is not guaranteed to be
                    // newest first.
                    LocalGalleryItems.Insert(0, galleryItem);
                }
                catch (Exception ex)
                {
                    Log.ForContext("TAG", TAG).Error(ex, "Failed to deserialize gallery item");
                }
            }
        }

        /// <summary>
        /// Writes the item as JSON to the media path with its extension changed to .meta, so X.jpg
        /// gives X.meta, replacing any earlier file. If the write fails it logs, reports to
        /// analytics and returns false.
        /// </summary>
        private bool SaveLocalGalleryItem(LocalGalleryItem galleryItem, string mediaFilePath)
        {
            // Save to filesystem
            try
            {
                string path = Path.ChangeExtension(mediaFilePath, "meta");
                using (StreamWriter stream = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)))
                {
                    stream.Write(JsonConvert.SerializeObject(galleryItem));
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to serialize gallery item");
                AnalyticsApi.LogError("Failed to serialize gallery item", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Leaves the empty set from the constructor in place when the file is missing, unreadable
        /// or holds JSON null.
        /// </summary>
        private void LoadLikedRemoteGalleryItems()
        {
            if (!File.Exists(_LikedRemoteGalleryItemsPath))
            {
                return;
            }

            try
            {
                using (StreamReader file = new StreamReader(new FileStream(_LikedRemoteGalleryItemsPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    // The ?? fallback keeps a non-null set when the file's content deserializes to
                    // null.
                    _LikedRemoteGalleryItems = JsonConvert.DeserializeObject<HashSet<string>>(file.ReadToEnd()) ?? _LikedRemoteGalleryItems;
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to load liked remote gallery items");
                AnalyticsApi.LogError("Failed to load liked remote gallery items", ex);
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so afterwards the file holds exactly the
        /// current set as a JSON array.
        /// </summary>
        private void SaveLikedRemoteGalleryItems()
        {
            try
            {
                using (StreamWriter file = new StreamWriter(File.Open(_LikedRemoteGalleryItemsPath, FileMode.Create)))
                {
                    file.Write(JsonConvert.SerializeObject(_LikedRemoteGalleryItems));
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to save liked remote gallery items");
                AnalyticsApi.LogError("Failed to save liked remote gallery items", ex);
            }
        }

        /// <summary>
        /// Same pattern as the liked set, applied to the flagged ids and their file.
        /// </summary>
        private void LoadFlaggedRemoteGalleryItems()
        {
            if (!File.Exists(_FlaggedRemoteGalleryItemsPath))
            {
                return;
            }

            try
            {
                using (StreamReader file = new StreamReader(new FileStream(_FlaggedRemoteGalleryItemsPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    _FlaggedRemoteGalleryItems = JsonConvert.DeserializeObject<HashSet<string>>(file.ReadToEnd()) ?? _FlaggedRemoteGalleryItems;
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to load flagged remote gallery items");
                AnalyticsApi.LogError("Failed to load flagged remote gallery items", ex);
            }
        }

        /// <summary>
        /// Rewrites the flagged-id file in full. Failures are logged and sent to analytics but not
        /// returned, so FlagRemoteGalleryItem still reports success.
        /// </summary>
        private void SaveFlaggedRemoteGalleryItems()
        {
            try
            {
                using (StreamWriter file = new StreamWriter(File.Open(_FlaggedRemoteGalleryItemsPath, FileMode.Create)))
                {
                    file.Write(JsonConvert.SerializeObject(_FlaggedRemoteGalleryItems));
                }
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to save flagged remote gallery items");
                AnalyticsApi.LogError("Failed to save flagged remote gallery items", ex);
            }
        }

        /// <summary>
        /// Deletes the media file and its .meta file, then removes the item from LocalGalleryItems.
        /// The media path is rebuilt from the gallery directory and the stored file name, in the
        /// same way LoadLocalGallery does it. A missing file is not an error, so the result is true
        /// unless a delete throws.
        /// </summary>
        public bool DeleteLocalGalleryItemOnDevice(LocalGalleryItem galleryItem)
        {
            try
            {
                string mediaFilePath = Path.Combine(_LocalGalleryDirectory, Path.GetFileName(galleryItem.Url.AbsolutePath));
                if (File.Exists(mediaFilePath))
                {
                    File.Delete(mediaFilePath);
                }
                string metadataFilePath = Path.ChangeExtension(mediaFilePath, "meta");
                if (File.Exists(metadataFilePath))
                {
                    File.Delete(metadataFilePath);
                }
                // List.Remove matches by Equals and does nothing if the item is not in the list.
                LocalGalleryItems.Remove(galleryItem);
                return true;
            }
            catch (Exception ex)
            {
                Log.ForContext("TAG", TAG).Error(ex, "Failed to delete local gallery item on device");
                AnalyticsApi.LogError("Failed to delete local gallery item on device", ex);
                return false;
            }
        }

        #region Properties

        /// <summary>
        /// Items added at run time go to the front. The list reference never changes, unlike
        /// RemoteGalleryItems.
        /// </summary>
        public List<LocalGalleryItem> LocalGalleryItems { get; }
        /// <summary>
        /// Replaced on a full refresh and appended to on incremental loads, both by
        /// GetRemoteGallery.
        /// </summary>
        public List<RemoteGalleryItem> RemoteGalleryItems { get; private set; }

        /// <summary>
        /// Paging cursor from the last successful GetRemoteGallery response; it is null until the
        /// first one arrives.
        /// </summary>
        public string RemoteGalleryItemCursor { get; private set; }

        public GallerySortOrder SortOrder { get; set; }

        #endregion
    }
}
