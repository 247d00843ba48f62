/*
 * Loads the league's conferences and teams, then a chosen team's manifest, and downloads that
 * team's content packs before making it the current team. LoadTeams fills Conferences, Teams and
 * OtherTeams and restores the saved team. LoadManifestForTeam fills ContentPacks and the mask
 * lists, records the team as pending and calls StartDownloadContentPacks. The nested
 * BulkDownloader fetches packs one after another and, once all finish, hands the pending team to
 * CurrentTeam through BulkDownloadsFinished. Callers learn of progress and outcomes only through
 * the public Action fields, and each one is invoked only when set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Newtonsoft.Json;
using Xamarin;
using SelreBex.CachedHttpDownloaderXamarin;
using Serilog;
using SelreBex.ProductManagerXamarin;
using System.Collections.Concurrent;
using System.IO;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
    public class ContentManager
    {
        /// <summary>
        /// Preference key under which the current team's id is persisted across runs.
        /// </summary>
        static readonly string CURRENT_TEAM_KEY = "CURRENT_TEAM";
        static readonly string TAG = "ContentManager";

        readonly IProductManager _ProductManager;
        TeamModel _CurrentTeam;
        MaskModel _CurrentMask;
        /// <summary>
        /// The team whose manifest was loaded last. It becomes CurrentTeam only after its packs
        /// finish downloading, or at once when none need downloading.
        /// </summary>
        TeamModel _PendingTeamSelection;
        
        /// <summary>
        /// These callbacks are plain public delegate fields, not events, so assigning one with =
        /// replaces any earlier handler. Each is checked for null before it is invoked.
        /// </summary>
        public Action DownloadTeamsStarted;
        public Action DownloadTeamsSucceeded;
        public Action DownloadTeamsFailed;
        public Action<int> DownloadTeamsUpdated;

        public Action DownloadManifestStarted;
        public Action DownloadManifestSucceeded;
        public Action DownloadManifestFailed;
        public Action<int> DownloadManifestUpdated;

        public Action CurrentTeamChanged;
        public Action CurrentMaskChanged;

        public Action<string> DownloadPackageStarted;
        public Action<int> DownloadPackageProgress;
        public Action DownloadPackageFinished;
        public Action<string> DownloadPackageFailed;

        /// <summary>
        /// Teams sort ascending by order.
        /// </summary>
        readonly static Comparison<TeamModel> sortTeamsCompare = (TeamModel t1, TeamModel t2) => {
                        return t1.order.CompareTo(t2.order);
                };
        /// <summary>
        /// Conferences sort ascending by order, e.g. orders 3, 1, 2 come out as 1, 2, 3.
        /// </summary>
        static Comparison<ConferenceModel> sortConferences = (ConferenceModel c1, ConferenceModel c2) => {
                return c1.order - c2.order;
            };
        /// <summary>
        /// Sets each team's back-reference to its conference. TeamModel keeps that reference weak,
        /// so it stays usable only while the conference itself is still referenced, here through
        /// Conferences.
        /// </summary>
        static Action<ConferenceModel> ConferenceSetTeamParent = (ConferenceModel c) => {
                c.teams.ForEach((TeamModel t) => {t.conference = c;});
            }; 

        /// <summary>
        /// All lists start empty rather than null, so lookups return nothing instead of throwing
        /// before any download. AppData and the current team stay null until set.
        /// </summary>
        public ContentManager(IProductManager productManager)
        {
            _ProductManager = productManager;

            Conferences = new List<ConferenceModel>();
            Teams = new List<TeamModel>();
            OtherTeams = new List<TeamModel>();
            ContentPacks = new List<ContentPackModel>();
            AvailableMasks = new List<MaskModel>();
            AllMasks = new List<MaskModel>();
        }

        public List<ConferenceModel> Conferences { get; private set; }
        public List<TeamModel> Teams { get; private set; }
        public List<TeamModel> OtherTeams { get; private set; }
        public List<ContentPackModel> ContentPacks { get; private set; }
        public List<MaskModel> AvailableMasks { get; private set; }

        public List<MaskModel> AllMasks { get; private set; }
        public AppModel AppData { get; private set; }
        /// <summary>
        /// Setting persists the team id first, then raises CurrentTeamChanged. Setting the same
        /// team again still saves and notifies.
        /// </summary>
        public TeamModel CurrentTeam
        {
            get { return _CurrentTeam; }
            set
            {
                _CurrentTeam = value;
                SaveCurrentTeam();
                if (CurrentTeamChanged != null)
                    CurrentTeamChanged();
            }
        }
        /// <summary>
        /// Unlike CurrentTeam, the mask is not persisted; only CurrentMaskChanged is raised.
        /// </summary>
        public MaskModel CurrentMask
        {
            get { return _CurrentMask; }
            set
            {
                _CurrentMask = value;
                if (CurrentMaskChanged != null)
                    CurrentMaskChanged();
            }
        }
        public string AppStoreVersion{
            get { return string.Empty; }
        }

        /// <summary>
        /// Fetches the league's team list and, on success, rebuilds the conference and team lists
        /// from it. The URL is the base, version and league joined, with a trailing slash appended.
        /// </summary>
        public void LoadTeams()
        {
            if (DownloadTeamsStarted != null)
                DownloadTeamsStarted();

            var constants = DrabetixNCAAFSharedConstants.Constants;
            string url = Path.Combine(constants.WebServiceBaseUrl, constants.WebServiceVersion, constants.WebServiceLeague);
            url += '/';

            // DownloadTeamsUpdated is passed by value here, so a handler assigned after this call
            // receives no progress for this download.
            CachedHttpDownloader.DownloadUrl(url, CachedHttpDownloader.Priority.High, CachedHttpDownloader.CachingPolicy.Default, DownloadTeamsUpdated, (CachedHttpDownloader.HttpResponse response) =>
            {
                // A null body means the download failed, and the existing lists are left as they
                // were.
                if (response.Content == null)
                {
                    if (DownloadTeamsFailed != null)
                        DownloadTeamsFailed();
                    return;
                }

                try
                {
                    string responseString = System.Text.Encoding.UTF8.GetString(response.Content, 0, response.Content.Length);
                    var conferences = JsonConvert.DeserializeObject<List<ConferenceModel>>(responseString);
                    if (conferences != null)
                        conferences.Sort(sortConferences);

                    // A null or empty list counts as failure and, like a null body, keeps the
                    // previous conferences and teams.
                    if (conferences != null && conferences.Count > 0)
                    {
                        conferences.ForEach(ConferenceSetTeamParent);

                        Conferences = conferences;
                        List<TeamModel> tmpTeams = new List<TeamModel>();
  
                        Conferences.ForEach((ConferenceModel c) => { tmpTeams.AddRange(c.teams); });
                        // Sorting before the copy gives both Teams and OtherTeams ascending order.
                        // E.g. teams with order 2, 5, 9, where 5 is not real, give Teams 2, 9 and
                        // OtherTeams 5.
                        tmpTeams.Sort(sortTeamsCompare);

                        List<TeamModel> tmpOtherTeams = new List<TeamModel>(tmpTeams);

                        tmpTeams.RemoveAll((TeamModel t) => { return !t.isReal; });
                        tmpOtherTeams.RemoveAll((TeamModel t) => { return t.isReal; });

                        Teams = tmpTeams;
                        OtherTeams = tmpOtherTeams;

                        // The saved team is restored only after the lists are replaced, so its id
                        // is looked up among the fresh conferences.
                        LoadCurrentTeam();
                        if (DownloadTeamsSucceeded != null)
                            DownloadTeamsSucceeded();
                    }
                    else
                    {
                        if (DownloadTeamsFailed != null)
                            DownloadTeamsFailed();
                    }
                }
                catch (System.Exception e)
                {
                    Dictionary<string, string> loges = new Dictionary<string, string>();
                    loges.Add("Object", "ContentManager");
                    loges.Add("Operation", "ParsingTeams");
                    Insights.Report(e, loges, Insights.Severity.Error);
                    if (DownloadTeamsFailed != null)
                        DownloadTeamsFailed();
                    // After reporting and signaling failure, the exception is rethrown out of the
                    // callback to whatever invoked it.
                    throw;
                }
            });
        }

        /// <summary>
        /// Queues every default pack plus each purchased one and starts a BulkDownloader for the
        /// pending team. With nothing to download, the pending team becomes current at once, which
        /// saves it and raises CurrentTeamChanged.
        /// </summary>
        public void StartDownloadContentPacks()
        {
            var contentsToDownload = new LinkedList<ContentPackModel>();
            foreach (var contentPack in ContentPacks)
                if (contentPack.type == ContentPackType.Default || _ProductManager.ProductIsPurchased(contentPack.productId))
                    contentsToDownload.AddLast(contentPack);

            if (contentsToDownload.Count > 0)
                new BulkDownloader(this, _PendingTeamSelection, contentsToDownload).StartDownload();
            else
                CurrentTeam = _PendingTeamSelection;
        }

        /// <summary>
        /// Fetches the team's monolithic manifest from base/version/league/conference code/team
        /// code. team.conference must still be set, since its code is part of the URL.
        /// </summary>
        public void LoadManifestForTeam(TeamModel team)
        {
            if (DownloadManifestStarted != null)
                DownloadManifestStarted();

            var constants = DrabetixNCAAFSharedConstants.Constants;
            string url = Path.Combine(constants.WebServiceBaseUrl, constants.WebServiceVersion, constants.WebServiceLeague,
                                        team.conference.code, team.code, "monolithic");

            CachedHttpDownloader.DownloadUrl(url, CachedHttpDownloader.Priority.High, CachedHttpDownloader.CachingPolicy.Default,
                                                DownloadManifestUpdated, (CachedHttpDownloader.HttpResponse response) =>
                                                {
                                                    if (response.Content == null)
                                                    {
                                                        Log.ForContext("TAG", TAG).Warning("Response content is null in LoadManifestForTeam");
                                                        Insights.Report(new Exception("Response content is null in LoadManifestForTeam for team " + team.school));
                                                        if (DownloadManifestFailed != null)
                                                            DownloadManifestFailed();
                                                        return;
                                                    }

                                                    try
                                                    {
                                                        string responseString = System.Text.Encoding.UTF8.GetString(response.Content, 0, response.Content.Length);
                                                        // The converter links looks to masks, marks effect
                                                        // masks, and sorts categories, packs and masks
                                                        // before anything below reads them.
                                                        ManifestModel manifest = JsonConvert.DeserializeObject<ManifestModel>(responseString, new ManifestModelConverter());

														if (manifest != null)
                                                        {
															AppData = manifest.app;
                                                        	ContentPacks = manifest.contentPacks;

                                                            // AllMasks is every pack's masks concatenated in
                                                            // pack order. AvailableMasks then refers to the same
                                                            // list instance, so a change made through one shows
                                                            // through the other.
                                                            List<MaskModel> allMasks = new List<MaskModel>();
                                                            foreach (var contentPack in ContentPacks)
                                                            {
                                                                allMasks.AddRange(contentPack.masks);
                                                            }
                                                            AllMasks = allMasks;

                                                            AvailableMasks = AllMasks;
                                                            // The team becomes pending here. Any BulkDownloader
                                                            // still running for an earlier team then stops short
                                                            // of making that team current.
                                                            _PendingTeamSelection = team;
                                                            ApplicationManager app = ApplicationManager.Instance;
                                                            // Only purchasable packs are passed to the product
                                                            // manager's inventory query.
                                                            app.ProductManager.QueryInventory(ContentPacks.FindAll((ContentPackModel pack) => { return pack.type == ContentPackType.Purchasable; }).ToList<IInAppProduct>());
                                                            
															// This runs before DownloadManifestSucceeded, so
															// when no pack needs downloading, CurrentTeamChanged
															// fires before the success callback.
															StartDownloadContentPacks();
                                                            if (DownloadManifestSucceeded != null)
                                                                DownloadManifestSucceeded();

														}
														else
														{
															Log.ForContext("TAG", TAG).Error("JsonConvert.DeserializeObject returned null in LoadManifestForTeam");
															Insights.Report(new Exception("JsonConvert.DeserializeObject returned null in LoadManifestForTeam"));

															if (DownloadManifestFailed != null)
																DownloadManifestFailed();
														}
                                                    }
                                                    catch (System.Exception e)
                                                    {
                                                        Log.ForContext("TAG", TAG).Error(e, "Failed to parse manifest in LoadManifestForTeam");
                                                        Dictionary<string, string> logges = new Dictionary<string, string>();
                                                        logges.Add("Object", "ContentManager");
                                                        logges.Add("Operation", "ParsingMonolithic");
                                                        Insights.Report(e, logges, Insights.Severity.Error);
                                                        if (DownloadManifestFailed != null)
                                                            DownloadManifestFailed();
                                                        throw;
                                                    }
                                                });
        }

        /// <summary>
        /// Returns the first pack whose productId matches, or null.
        /// </summary>
        public ContentPackModel GetContentPackByProductId(string productId)
        {
            return ContentPacks.Find((ContentPackModel contentPack) =>
            {
                return contentPack.productId == productId;
            });
        }

        /// <summary>
        /// Uses the same selection rule as StartDownloadContentPacks: default packs plus purchased
        /// ones, in ContentPacks order. A null ContentPacks yields an empty list.
        /// </summary>
        public List<ContentPackModel> GetAvailableContentPacks()
        {
            var returnValue = new List<ContentPackModel>();
            if (ContentPacks == null)
                return returnValue;

            foreach (var contentPack in ContentPacks)
            {
                if (contentPack.type == ContentPackType.Default ||
                    _ProductManager.ProductIsPurchased(contentPack.productId))
                {
                    returnValue.Add(contentPack);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Searches every conference, so teams in both Teams and OtherTeams are found. The first
        /// match in conference order wins, and null means no team has the id.
        /// </summary>
        public TeamModel FindTeamById(string id)
        {
            foreach (ConferenceModel conference in Conferences)
            {
                var team = conference.teams.Find(t => t.id == id);
                if (team != null)
                    return team;
            }
            return null;
        }

        public ConferenceModel FindConferenceById(string id)
        {
            return Conferences.Find(c => c.id == id);
        }

        /// <summary>
        /// Returns the first mask with the id across packs in ContentPacks order, or null.
        /// </summary>
        public MaskModel FindMaskById(string id)
        {
            foreach (var contentPack in ContentPacks)
            {
                var mask = contentPack.masks.Find(m => m.id == id);
                if (mask != null)
                    return mask;
            }
            return null;
        }

        /// <summary>
        /// A null team stores a null preference, clearing the saved choice.
        /// </summary>
        void SaveCurrentTeam()
        {
            if (_CurrentTeam != null)
                PreferencesUtils.SetStringPreference(CURRENT_TEAM_KEY, _CurrentTeam.id);
            else
                PreferencesUtils.SetStringPreference(CURRENT_TEAM_KEY, null);
        }

        /// <summary>
        /// Sets the field directly, so restoring neither re-saves nor raises CurrentTeamChanged. A
        /// saved id that matches no team sets the current team to null.
        /// </summary>
        void LoadCurrentTeam()
        {
            string currentTeamId = PreferencesUtils.GetStringPreference(CURRENT_TEAM_KEY, null);
            if (string.IsNullOrEmpty(currentTeamId))
                return;

            TeamModel team = FindTeamById(currentTeamId);
            _CurrentTeam = team;
        }

        /// <summary>
        /// Completion hand-off from BulkDownloader: the pending team becomes current through the
        /// property, which persists it and notifies.
        /// </summary>
        void BulkDownloadsFinished()
        {
            CurrentTeam = _PendingTeamSelection;
        }

        /// <summary>
        /// Downloads one batch of packs sequentially: a pack starts only when the previous one
        /// reports completion. Progress is scaled across the whole batch.
        /// </summary>
        class BulkDownloader : ProductDownloader.IDataDownloadProgress
        {

            /// <summary>
            /// Packs still waiting, drained from the front as each download starts.
            /// </summary>
            readonly LinkedList<ContentPackModel> _ContentsToDownload;
            /// <summary>
            /// Batch size, fixed at construction. The batch is only built for a non-empty list, so
            /// the progress division below never divides by zero.
            /// </summary>
            volatile int _TotalDownloads;
            volatile int _NumDownloaded;
            readonly ContentManager _Parent;
            readonly TeamModel _Team;

            /// <summary>
            /// Once set, this flag stays set for the rest of the batch.
            /// </summary>
            bool _HadFailureDownloadingContents;

			public BulkDownloader(ContentManager parent, TeamModel team, LinkedList<ContentPackModel> contentsToDownload)
            {
                _Parent = parent;
                _Team = team;
                _ContentsToDownload = contentsToDownload;
                _TotalDownloads = contentsToDownload.Count;
                _NumDownloaded = 0;
                _HadFailureDownloadingContents = false;
            }

            public void StartDownload()
            {
                if (_ContentsToDownload.Count > 0)
                {
                    ContentPackModel toDownload = _ContentsToDownload.First.Value;
                    _ContentsToDownload.RemoveFirst();

                    StartDownloadContent(toDownload);
                }
                else
                {
                    _Parent.BulkDownloadsFinished();
                    if(_Parent.DownloadPackageFinished != null)
                        _Parent.DownloadPackageFinished();
                }
            }

            void StartDownloadContent(ContentPackModel content)
            {
                try {
					// Packs land under PacksDir/team name/product id, and the same path is rebuilt
					// on completion to locate the mask files.
					var destDir = Path.Combine(DrabetixNCAAFSharedConstants.Constants.PacksDir, _Team.name, content.productId);
                    var fileDownloader = new ProductDownloader();
                    fileDownloader.AddProgressListener(this);
                    fileDownloader.DownloadFile(content.source, destDir, content);
                }
                catch(System.Exception e)
                {
                    // A pack whose download cannot start is reported by its product id.
                    Log.ForContext("TAG", TAG).Error(e, "Failed to start download for model file");
                    if (_Parent.DownloadPackageFailed != null)
                        _Parent.DownloadPackageFailed(content.productId);
                }
            }
            /// <summary>
            /// Handles every download event for the batch. Any exception inside is logged and
            /// swallowed, so none propagates back to the downloader.
            /// </summary>
            void ProductDownloader.IDataDownloadProgress.ProgressChanged(ProductDownloader.DownloadEvent evt, Dictionary<string, object> data)
            {
                try
                {
                    // The pack comes back through the event data's context entry.
                    ContentPackModel content = data[ProductDownloader.ContextKey] as ContentPackModel;
                    switch (evt)
                    {
                        case ProductDownloader.DownloadEvent.FAILED_EVENT:
                            _HadFailureDownloadingContents = true;
                            break;
                        case ProductDownloader.DownloadEvent.STARTED_EVENT:
                            if(_Parent.DownloadPackageStarted != null)
                                _Parent.DownloadPackageStarted(content.productId);
                            break;
                        case ProductDownloader.DownloadEvent.COMPLETED_EVENT:
                            // The next pack starts before this one's mask paths are set, keeping
                            // downloads strictly one at a time.
                            _NumDownloaded++;
                            if(_ContentsToDownload.Count > 0)
                            {
                                ContentPackModel toDownload = _ContentsToDownload.First.Value;
                                _ContentsToDownload.RemoveFirst();
                                StartDownloadContent(toDownload);
                            }
                            //Update content with path to downloaded and unzipped file
							string pack_dir = Path.Combine(DrabetixNCAAFSharedConstants.Constants.PacksDir, _Team.name, content.productId);
                            foreach (MaskModel mask in content.masks)
                            {
                                // Each mask points to its tech name plus .imbin inside the pack
                                // folder, e.g. tech x gives PacksDir/team/productId/x.imbin.
                                mask.filePath = Path.Combine(pack_dir, string.Format("{0}.imbin", mask.tech));
                            }
                            // Resetting progress to 0 and falling through reports the completed
                            // share alone, e.g. 2 of 4 packs done gives 50.
                            data[ProductDownloader.ProgressKey] = 0;
                            goto case ProductDownloader.DownloadEvent.PROGRESS_EVENT;
                        case ProductDownloader.DownloadEvent.PROGRESS_EVENT:
                            if (_Parent.DownloadPackageProgress != null)
                            {
                                // Overall percent is this pack's percent divided by the batch
                                // size, plus the finished packs' share computed with integer
                                // division. E.g. 1 of 4 done and the current pack at 50 gives 12.5
                                // + 25, truncated to 37.
                                float progress = (int)data[ProductDownloader.ProgressKey];
                                _Parent.DownloadPackageProgress((int)((progress / _TotalDownloads) + ((_NumDownloaded * 100) / _TotalDownloads)));
                            }
                            break;
                    }

                    // After any failure, each later event reports failure for its own pack, and
                    // the finished branch is never reached for this batch.
                    if (_HadFailureDownloadingContents)
                    {
                        if (_Parent.DownloadPackageFailed != null)
                            _Parent.DownloadPackageFailed(content.productId);
                    }
                    // A batch of a team no longer pending (another team was picked meanwhile) ends
                    // without making its team current.
                    else if (_NumDownloaded == _TotalDownloads && _Team == _Parent._PendingTeamSelection)
                    {
                        _Parent.BulkDownloadsFinished();
                        if(_Parent.DownloadPackageFinished != null)
                            _Parent.DownloadPackageFinished();
                            
                    }
                }
                catch (System.Exception e)
                {
                    Log.ForContext("TAG", TAG).Error(e, "");
                }
            }
        }
    }
}
