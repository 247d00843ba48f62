/*
 * Loads a league's conferences and teams from a web service, then one team's manifest of content
 * packs and masks, and downloads mask files for that team. LoadLeague fills Conferences, Teams and
 * OtherTeams and restores the saved team. LoadManifestForTeam replaces ContentPacks, Categories
 * and AllMasks, queries the product manager's inventory and marks the team as pending. It then
 * starts a BulkDownloader, which fetches its queued items one after another. When a bulk download
 * ends, or there is nothing to fetch, the pending team becomes CurrentTeam, which is saved to
 * preferences. Results reach callers through the public Action fields, raised from download
 * callbacks, not through return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.SyveTo;
using SelreBex.ValdaLio.Content;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ProductManagerXamarin;

using Newtonsoft.Json;

using Serilog;

namespace SelreBex.ValdaLio.Content
{
  public class ContentManager
  {
    /// <summary>
    /// Chooses what the store sells. With Packs, whole content packs are queried and listed. With
    /// Masks, the individual masks inside every pack are queried and listed instead.
    /// </summary>
    public enum PurchaseLevel
    {
      Packs,
      Masks
    }

    /// <summary>
    /// League events. Started fires before the request is sent. Updated is handed to the downloader
    /// as its progress handler. A response fires Succeeded only when at least one conference was
    /// parsed, and Failed otherwise.
    /// </summary>
    public Action DownloadLeagueStarted;
    public Action DownloadLeagueSucceeded;
    public Action DownloadLeagueFailed;
    public Action<int> DownloadLeagueUpdated;

    /// <summary>
    /// Manifest events follow the same pattern as the league events. Succeeded is raised only after
    /// inventory queries and downloads have been started for the parsed manifest.
    /// </summary>
    public Action DownloadManifestStarted;
    public Action DownloadManifestSucceeded;
    public Action DownloadManifestFailed;
    public Action<int> DownloadManifestUpdated;

    public Action CurrentTeamChanged;
    public Action<MaskModel> CurrentMaskChanged;
    /// <summary>
    /// Per-item download events are keyed by the item's productId and raised by BulkDownloader.
    /// </summary>
    public Action<string> DownloadContentStarted;
    public Action<string, int> DownloadContentProgress;
    public Action<string> DownloadContentFinished;
    public Action<string, DownloadResult> DownloadContentFailed;
    /// <summary>
    /// Bulk events cover one queue of items. Finished gets true only if no item in that queue
    /// failed or was canceled.
    /// </summary>
    public Action BulkDownloadContentStarted;
    public Action<int> BulkDownloadContentProgress;
    public Action<bool> BulkDownloadContentFinished;

    /// <summary>
    /// Preference key under which the current team's id is stored between runs.
    /// </summary>
    private static readonly string CURRENT_TEAM_KEY = "CURRENT_TEAM";
    private static readonly string TAG = "ContentManager";

    private readonly string _WebServiceLeague;
    private readonly string _ContentDirectory;
    private readonly IProductManager _ProductManager;
    private readonly IAppStringsModelFactory _AppStringsFactory;
    private readonly PurchaseLevel _PurchaseLevel;

    private TeamModel _CurrentTeam;
    private MaskModel _CurrentMask;
    /// <summary>
    /// Team whose manifest was loaded last. It becomes CurrentTeam only when a bulk download
    /// finishes.
    /// </summary>
    private TeamModel _PendingTeamSelection;

    public ContentManager (string webServiceLeague, string contentDirectory, IProductManager productManager, IAppStringsModelFactory appStringsFactory, PurchaseLevel purchaseLevel)
    {
      _WebServiceLeague = webServiceLeague;
      _ContentDirectory = contentDirectory;
      _ProductManager = productManager;
      _AppStringsFactory = appStringsFactory;
      _PurchaseLevel = purchaseLevel;

      // Lists start empty so lookups and counts work before any load. Categories is not set here
      // and stays null until a manifest is parsed.
      Conferences = new List<ConferenceModel> ();
      Teams = new List<TeamModel> ();
      OtherTeams = new List<TeamModel> ();
      ContentPacks = new List<ContentPackModel> ();
      AllMasks = new List<MaskModel> ();

      CurrentMask = MaskModel.Empty;

    }

    public List<ConferenceModel> Conferences { get; private set; }
    public List<TeamModel> Teams { get; private set; }
    public List<TeamModel> OtherTeams{ get; private set; }
    public List<ContentPackModel> ContentPacks { get; private set; }
    public List<CategoryModel> Categories{ get; private set; }
    public List<MaskModel> AllMasks { get; private set; }

    public TeamModel CurrentTeam
    {
      get
      {
        return _CurrentTeam;
      }
      set
      {
        // Every assignment saves the id to preferences and raises CurrentTeamChanged, even when
        // the same team is assigned again.
        _CurrentTeam = value;

        SaveCurrentTeam ();

        if (CurrentTeamChanged != null)
        {
          CurrentTeamChanged ();
        }
      }
    }

    public MaskModel CurrentMask
    {
      get
      {
        return _CurrentMask;
      }
      set
      {
        _CurrentMask = value;

        if (CurrentMaskChanged != null)
        {
          CurrentMaskChanged (_CurrentMask);
        }
      }
    }

    /// <summary>
    /// Counts real teams plus the other, non-real teams.
    /// </summary>
    public int NumTeams { get{ return Teams.Count + OtherTeams.Count; } }

    public AppStringsModel AppStrings { get; private set; }

    public string ShareCaption
    {
      // The current team's caption overrides the league default when it is non-empty. This needs
      // AppStrings (set by LoadLeague) and CurrentTeam to be non-null. The team's caption is
      // filled in by LoadManifestForTeam.
      get
      {
        string shareText = AppStrings.shareCaption;
        if (!string.IsNullOrEmpty (CurrentTeam.shareCaption))
        {
          shareText = CurrentTeam.shareCaption;
        }

        return shareText;
      }
    }

    public string ShareEmailSubject
    {
      get
      {
        string subjectText = AppStrings.shareEmailSubject;
        if (!string.IsNullOrEmpty (CurrentTeam.shareEmailSubject))
        {
          subjectText = CurrentTeam.shareEmailSubject;
        }

        return subjectText;
      }
    }

    public string ShareEmailBody
    {
      get
      {
        string bodyText = AppStrings.shareEmailBody;
        if (!string.IsNullOrEmpty (CurrentTeam.shareEmailBody))
        {
          bodyText = CurrentTeam.shareEmailBody;
        }

        return bodyText;
      }
    }

    /// <summary>
    /// Requests the league at base/leagues/{league}?locale={locale} and parses it with a converter
    /// built from the strings factory.
    /// </summary>
    public void LoadLeague ()
    {
      if (DownloadLeagueStarted != null)
      {
        DownloadLeagueStarted ();
      }

      string leagueUrl = Path.Combine(SportsBallConstants.ApiBaseUrl, "leagues", _WebServiceLeague);
      string locale = IMWebServiceUtils.GetLocale();
      leagueUrl = leagueUrl + string.Format("?locale={0}", locale);

      CachedHttpDownloader.DownloadUrl (leagueUrl, CachedHttpDownloader.Priority.High, CachedHttpDownloader.CachingPolicy.Default, DownloadLeagueUpdated,
        response =>
      {
        // A response without content counts as a failure. No parsing is attempted.
        if (response.Content == null)
        {
          if (DownloadLeagueFailed != null)
          {
            DownloadLeagueFailed ();
          }
        }
        else
        {
          try
          {
            string message = Encoding.UTF8.GetString (response.Content, 0, response.Content.Length);

            LeagueModel league = JsonConvert.DeserializeObject<LeagueModel>(message,
              new LeagueModelConverter(_AppStringsFactory)
              );
            
            List<ConferenceModel> conferences = league.conferences;
            AppStrings = league.appStrings;

            if (conferences != null)
            {
              // Conferences are sorted by ascending order value before they are used or stored.
              conferences.Sort ((ConferenceModel c1, ConferenceModel c2) =>
                                {
                                  return c1.order - c2.order;
                                });
            }

            if (conferences != null && conferences.Count > 0)
            {
              // Each team gets a back-reference to its conference. LoadManifestForTeam needs it to
              // build the manifest URL.
              conferences.ForEach ((ConferenceModel c) =>
                                   {
                                     c.teams.ForEach ((TeamModel t) =>
                                                      {
                                                        t.conference = c;
                                                      });
                                   });
              Conferences = conferences;

              // All teams are flattened and sorted by order, then split into real teams (Teams)
              // and the rest (OtherTeams). Both keep the sorted order. For example, orders 3
              // (real), 1 (not real), 2 (real) give Teams [2, 3] and OtherTeams [1].
              List<TeamModel> tmpTeams = new List<TeamModel> ();
              Conferences.ForEach ((ConferenceModel c) =>
                {
                  tmpTeams.AddRange (c.teams);
                });

              tmpTeams.Sort ((TeamModel t1, TeamModel t2) =>
                                          {
                                            return t1.order.CompareTo (t2.order);
                                          });

              List<TeamModel> tmpOtherTeams = new List<TeamModel> (tmpTeams);

              tmpTeams.RemoveAll ((TeamModel t) =>
                                  {
                                    return !t.isReal;
                                  });

              tmpOtherTeams.RemoveAll ((TeamModel t) =>
                                       {
                                         return t.isReal;
                                       });

              Teams = tmpTeams;
              OtherTeams = tmpOtherTeams;

              // Runs after the lists are replaced, so the saved id is looked up in the newly
              // parsed league.
              LoadCurrentTeam();

              if (DownloadLeagueSucceeded != null)
              {
                DownloadLeagueSucceeded ();
              }
            }
            else
            {
              if (DownloadLeagueFailed != null)
              {
                DownloadLeagueFailed ();
              }
            }
          }
          catch (Exception ex)
          {
            Log.ForContext ("TAG", TAG).Error (ex, string.Empty);
            if (DownloadLeagueFailed != null)
            {
              DownloadLeagueFailed ();
            }
            // Listeners are told of the failure first, then the exception is rethrown out of the
            // download callback.
            throw;
          }
        }
      });
    }

    /// <summary>
    /// Requires team.conference, which LoadLeague sets. The URL has the form
    /// base/{league}/{conference code}/{team code}/monolithic?locale={locale}.
    /// </summary>
    public void LoadManifestForTeam (TeamModel team)
    {
      if (DownloadManifestStarted != null)
      {
        DownloadManifestStarted ();
      }

      string manifestUrl = Path.Combine (SportsBallConstants.ApiBaseUrl, _WebServiceLeague,
                         team.conference.code, team.code, "monolithic");
      string locale = IMWebServiceUtils.GetLocale();
      manifestUrl = manifestUrl + string.Format("?locale={0}", locale);

      CachedHttpDownloader.DownloadUrl (manifestUrl, CachedHttpDownloader.Priority.High, CachedHttpDownloader.CachingPolicy.Default, DownloadManifestUpdated,
        response =>
      {
        if (response.Content == null)
        {
          Log.ForContext ("TAG", TAG).Warning ("Response content is null in LoadManifestForTeam");
          if (DownloadManifestFailed != null)
          {
            DownloadManifestFailed ();
          }
        }
        else
        {
          try
          {
            string message = Encoding.UTF8.GetString (response.Content, 0, response.Content.Length);

            ManifestModel manifest = JsonConvert.DeserializeObject<ManifestModel>(message,
              new ManifestModelConverter());
                
            if (manifest != null)
            {
              // The previous team's packs, categories and masks are replaced. AllMasks lists every
              // mask in pack order.
              ContentPacks = manifest.contentPacks;
              Categories = manifest.categories;

              List<MaskModel> allMasks = new List<MaskModel>();
              foreach (ContentPackModel pack in ContentPacks)
              {
                allMasks.AddRange(pack.masks);
              }

              AllMasks = allMasks;

              // Copies the team's share texts onto the passed team, so ShareCaption and the email
              // properties use them once it becomes current.
              team.shareCaption = manifest.team.shareCaption;
              team.shareEmailSubject = manifest.team.shareEmailSubject;
              team.shareEmailBody = manifest.team.shareEmailBody;

              // The team is only pending here. BulkDownloadsFinished promotes it once its
              // downloads end.
              _PendingTeamSelection = team;

              List<IInAppProduct> pendingProducts = new List<IInAppProduct>();
              // The inventory query covers only purchasable items: packs or masks, depending on
              // the purchase level.
              if (_PurchaseLevel == PurchaseLevel.Packs)
              {

                pendingProducts.AddRange(ContentPacks.FindAll(pack => pack.productType == ProductType.Purchasable).ToList<IInAppProduct>());

              }
              else
              {
                foreach (ContentPackModel pack in ContentPacks)
                {
                  pendingProducts.AddRange(pack.masks.FindAll(mask => mask.productType == ProductType.Purchasable).ToList<IInAppProduct>());
                }
              }
              _ProductManager.QueryInventory (pendingProducts);

              // Thumbnails are requested with no handler, so only the downloader's own caching
              // applies to them.
              DownloadThumbnails ();

              DoInitialContentDownload ();

                if (DownloadManifestSucceeded != null)
                {
                    DownloadManifestSucceeded();
                }
            }
            else
            {
              Log.ForContext("TAG", TAG).Error("JsonConvert.DeserializeObject returned null in LoadManifestForTeam");
                if (DownloadManifestFailed != null)
                {
                    DownloadManifestFailed();
                }
            }
          }
          catch (Exception ex)
          {
            Log.ForContext ("TAG", TAG).Error (ex, "Failed to parse manifest in LoadManifestForTeam");
            if (DownloadManifestFailed != null)
            {
              DownloadManifestFailed ();
            }
            throw;
          }
        }
      });
    }

    /// <summary>
    /// Queues every mask in the pack, whatever its purchase state, under CurrentTeam's folder. An
    /// empty pack finishes at once, which makes the pending team current.
    /// </summary>
    public void DownloadContentPack (ContentPackModel contentPack)
    {
      LinkedList<IDownloadableContent> contentsToDownload = new LinkedList<IDownloadableContent>(contentPack.masks);

      if (contentsToDownload.Count > 0)
      {
        StartBulkDownload (CurrentTeam, contentsToDownload);
      }
      else
      {
        BulkDownloadsFinished ();
      }
    }

    /// <summary>
    /// A single mask is still sent through a BulkDownloader, so the bulk events fire for it too.
    /// </summary>
    public void DownloadMask(MaskModel mask)
    {
      LinkedList<IDownloadableContent> contentsToDownload = new LinkedList<IDownloadableContent>();
      contentsToDownload.AddLast (mask);
      StartBulkDownload (CurrentTeam, contentsToDownload);
    }

    /// <summary>
    /// Lists items that are free to download or already purchased: packs under Packs, masks under
    /// Masks. The list is empty when ContentPacks is null.
    /// </summary>
    public List<IInAppProduct> GetAvailableProducts ()
    {
      List<IInAppProduct> availableProducts = new List<IInAppProduct> ();
      if (ContentPacks != null)
      {
        if (_PurchaseLevel == PurchaseLevel.Packs)
        {
          foreach (ContentPackModel pack in ContentPacks)
          {
            if (pack.productType == ProductType.Downloadable || _ProductManager.ProductIsPurchased (pack.productId))
            {
              availableProducts.Add (pack);
            }
          }
        }
        else
        {
          foreach (ContentPackModel pack in ContentPacks)
          {
            foreach (MaskModel mask in pack.masks)
            {
              if (mask.productType == ProductType.Downloadable || _ProductManager.ProductIsPurchased (mask.productId))
              {
                availableProducts.Add (mask);
              }
            }
          }
        }
      }

      return availableProducts;
    }

    /// <summary>
    /// Searches the teams of every conference, real or not, in conference order. Returns the first
    /// match, or null.
    /// </summary>
    public TeamModel FindTeamById (string id)
    {
      foreach (ConferenceModel c in Conferences)
      {
        TeamModel t = c.teams.Find (team => team.id == id);

        if (t != null)
        {
          return t;
        }
      }

      return null;
    }

    public ConferenceModel FindConferenceById (string id)
    {
      return Conferences.Find (c => c.id == id);
    }

    /// <summary>
    /// Returns the first mask with this id across all packs in order, or null.
    /// </summary>
    public MaskModel FindMaskById (string id)
    {
      foreach (ContentPackModel c in ContentPacks)
      {
        MaskModel m = c.masks.Find (mask => mask.id == id);

        if (m != null)
        {
          return m;
        }
      }

      return null;
    }

    /// <summary>
    /// The returned task is completed from the download callback. A response without content, bad
    /// JSON, or a missing "url" key all fault the task.
    /// </summary>
    public Task<string> GetLinkWithLocation (string conferenceCode, string teamCode, string linkName, double longitude, double latitude)
    {
      TaskCompletionSource<string> task = new TaskCompletionSource<string> ();

      string linkUrl = Path.Combine (SportsBallConstants.ApiBaseUrl, _WebServiceLeague,
                       conferenceCode, teamCode, "links", linkName);

      // Coordinates are added only when both are in range. A longitude of 200, for example, sends
      // the request without a query string.
      if (longitude >= -180.0 && longitude <= 180.0 && latitude >= -90.0 && latitude <= 90.0)
      {
        // Invariant culture keeps "." as the decimal separator on every device locale.
        linkUrl += string.Format (CultureInfo.InvariantCulture, "?longitude={0}&latitude={1}", longitude, latitude);
      }

      CachedHttpDownloader.DownloadUrl (linkUrl, CachedHttpDownloader.Priority.High, CachedHttpDownloader.CachingPolicy.Default,
        (CachedHttpDownloader.HttpResponse response) =>
      {
        if (response.Content == null)
        {
          task.SetException (new Exception("Can't download"));
        }
        else
        {
          try
          {
            string content = Encoding.UTF8.GetString (response.Content, 0, response.Content.Length);
          
            Dictionary<string, string> linkMap = JsonConvert.DeserializeObject<Dictionary<string, string>> (content);
            task.SetResult (linkMap ["url"]);
          }
          catch (Exception e)
          {
            task.SetException (e);
          }
        }
      });

      return task.Task;
    }

    /// <summary>
    /// Stores the current team's id, or null when there is no current team.
    /// </summary>
    private void SaveCurrentTeam ()
    {
      if (_CurrentTeam != null)
      {
        PreferencesUtils.SetStringPreference (CURRENT_TEAM_KEY, _CurrentTeam.id);
      }
      else
      {
		PreferencesUtils.SetStringPreference (CURRENT_TEAM_KEY, null);
      }
    }

    /// <summary>
    /// With no saved id, _CurrentTeam is left as it is. A saved id that is not in the new league
    /// sets it to null. The field is written directly, so nothing is saved again and no event
    /// fires.
    /// </summary>
    private void LoadCurrentTeam ()
    {
      string currentTeamId = PreferencesUtils.GetStringPreference(CURRENT_TEAM_KEY, null);

      if (string.IsNullOrEmpty (currentTeamId))
      {
        return;
      }

      TeamModel currentTeam = FindTeamById (currentTeamId);

      _CurrentTeam = currentTeam;
    }

    private void DownloadThumbnails ()
    {
      foreach (ContentPackModel pack in ContentPacks)
      {
        foreach (MaskModel mask in pack.masks)
        {
          // Only masks with a non-empty thumbnail URL are requested. The others are logged and
          // skipped.
          if (mask.thumbnailUrl.Length > 0)
          {
            CachedHttpDownloader.DownloadUrl(mask.thumbnailUrl, (Action<CachedHttpDownloader.HttpResponse>)null);
          }
          else
          {
            Log.ForContext("TAG", TAG).Warning("Thumbnail download skipped as thumbnailUrl is empty");
          }
        }
      }
    }

    /// <summary>
    /// Only free or purchased masks are queued. Each gets the path {content}/{pending team
    /// name}/{mask name}/{tech}.imbin, e.g. .../Tiger/face.imbin. A mask counts as Valid if either
    /// the .imbin or the .osgb file already exists there. Masks already on disk are still queued.
    /// </summary>
    private void DoInitialContentDownload ()
    {
      LinkedList<IDownloadableContent> contentsToDownload = new LinkedList<IDownloadableContent>();
      foreach (ContentPackModel pack in ContentPacks)
      {
        foreach (MaskModel mask in pack.masks)
        {
          if (mask.productType == ProductType.Downloadable || _ProductManager.ProductIsPurchased (mask.productId))
          {
            string contentDirForMask = Path.Combine(_ContentDirectory, _PendingTeamSelection.name, mask.name);

            mask.filePath = Path.Combine(contentDirForMask, string.Format("{0}.imbin", mask.tech));
            mask.contentStatus = (File.Exists(mask.filePath) || File.Exists (Path.Combine(contentDirForMask, string.Format("{0}.osgb", mask.tech))))
              ? ContentStatus.Valid
              : ContentStatus.Invalid;

            contentsToDownload.AddLast (mask);
          }
        }
      }

      // With nothing to queue, the pending team is made current right away, with no bulk events.
      if (contentsToDownload.Count > 0)
      {
        StartBulkDownload (_PendingTeamSelection, contentsToDownload);
      }
      else
      {
        BulkDownloadsFinished ();
      }
    }

    /// <summary>
    /// Each call creates its own BulkDownloader. Items within one downloader run one at a time.
    /// </summary>
    private void StartBulkDownload (TeamModel team, LinkedList<IDownloadableContent> contentsToDownload)
    {
      BulkDownloader bulkDownloader = new BulkDownloader (this, team, contentsToDownload, _ContentDirectory);
      bulkDownloader.Start ();
    }

    private void BulkDownloadsFinished ()
    {
      // Goes through the CurrentTeam setter, so the id is saved and CurrentTeamChanged fires. If
      // no manifest has been loaded yet, this sets CurrentTeam to null.
      CurrentTeam = _PendingTeamSelection;
    }

    /// <summary>
    /// Downloads a queue of items one after another. Start takes the first item, and every
    /// Completed, Failed or Canceled event starts the next. The queue is finished when
    /// _NumDownloaded reaches _TotalDownloads.
    /// </summary>
    private class BulkDownloader : ProductDownloader.IDataDownloadProgress
    {
      private readonly LinkedList<IDownloadableContent> _ContentsToDownload;
      /// <summary>
      /// _TotalDownloads starts at the queue length and drops by one for each item skipped for lack
      /// of a source.
      /// </summary>
      private volatile int _TotalDownloads;
      private volatile int _NumDownloaded;
      private readonly ContentManager _Parent;
      private readonly TeamModel _Team;
      private readonly string _ContentDirectory;
      private bool _AtLeastOneDownloadFailedOrCanceled;

      public BulkDownloader (ContentManager parent, TeamModel team, LinkedList<IDownloadableContent> contentsToDownload, string contentDirectory)
      {
        _Parent = parent;
        _Team = team;
        _ContentsToDownload = contentsToDownload;
        _ContentDirectory = contentDirectory;
        _TotalDownloads = contentsToDownload.Count;
      }

      public void Start ()
      {
        // Reset before starting, so the finish event reflects only this run.
        _AtLeastOneDownloadFailedOrCanceled = false;

        if (_Parent.BulkDownloadContentStarted != null)
        {
          _Parent.BulkDownloadContentStarted ();
        }

        if (_ContentsToDownload.Count > 0)
        {
          IDownloadableContent mask = _ContentsToDownload.First.Value;
          _ContentsToDownload.RemoveFirst ();
          StartDownloadingContent (mask);
        }
        else
        {
          // An empty queue finishes at once and reports success.
          _Parent.BulkDownloadsFinished ();
          if (_Parent.BulkDownloadContentFinished != null)
          {
            _Parent.BulkDownloadContentFinished (true);
          }
        }
      }

      private void StartDownloadingContent(IDownloadableContent content)
      {
        try
        {
          // The target is {content}/{team name}/{item name}. ChangeExtension with null strips any
          // extension from the last segment, so ".../Tiger.v2" becomes ".../Tiger".
          string downloadTargetDirectory = Path.Combine(_ContentDirectory, _Team.name, content.name);

          var prodDownloader = new ProductDownloader();
          prodDownloader.AddProgressListener(this);

          if (content.source != null)
          {
            var file = Path.ChangeExtension(downloadTargetDirectory, null);
            // The item is passed as context, so progress events can find the item they belong to.
            prodDownloader.DownloadFile(content.source, file, content);
          }
          else
          {
            Log.ForContext("TAG", TAG).Warning("Content download skipped as source is empty");
            // A skipped item lowers the total, so the finish check can still match the count of
            // finished items.
            _TotalDownloads--;

            // The next item is started directly, because a skipped item raises no event that would
            // advance the queue.
            if (_ContentsToDownload.Count > 0)
            {
              var nextContent = _ContentsToDownload.First.Value;
              _ContentsToDownload.RemoveFirst();
              StartDownloadingContent(nextContent);
            }
            else if (_TotalDownloads == 0)
            {
              // Every item was skipped: no download event will come to run the finish check.
              _Parent.BulkDownloadsFinished ();
              if (_Parent.BulkDownloadContentFinished != null)
              {
                _Parent.BulkDownloadContentFinished (!_AtLeastOneDownloadFailedOrCanceled);
              }
            }
          }
        }
        catch (Exception e)
        {
          // An item that fails to start is reported as UnknownFailure. It is neither counted as
          // finished nor removed from the total.
          Log.ForContext("TAG", TAG).Error(e, "Failed to start download for model file");
          if (_Parent.DownloadContentFailed != null)
          {
            _Parent.DownloadContentFailed(content.productId, DownloadResult.UnknownFailure);
          }
        }
      }

      void ProductDownloader.IDataDownloadProgress.ProgressChanged (ProductDownloader productDownloader, DownloadEvent evt, Dictionary<string, object> data)
      {
        try
        {
          // The item passed as context in StartDownloadingContent comes back here and is read as a
          // MaskModel.
          var mask = data [ProductDownloader.ContextKey] as MaskModel;

          switch (evt)
          {
            case DownloadEvent.Started:
              mask.contentStatus = ContentStatus.Downloading;
            if (_Parent.DownloadContentStarted != null)
            {
              _Parent.DownloadContentStarted (mask.productId);
            }
              break;
            case DownloadEvent.Progress:
              // Progress is the current item's percentage, from 0 to 100.
              int progress = (int)data [ProductDownloader.ProgressKey];
              mask.downloadPercentage = progress;
            if (_Parent.DownloadContentProgress != null)
            {
              _Parent.DownloadContentProgress (mask.productId, progress);
            }
            
            if (_Parent.BulkDownloadContentProgress != null)
            {
              // Overall percent is progress / total + done * 100 / total, using integer division.
              // With 4 items, 1 done and the current one at 50, this gives 12 + 25 = 37.
              _Parent.BulkDownloadContentProgress (progress / _TotalDownloads + (_NumDownloaded * 100) / _TotalDownloads);
            }
            
              break;
            case DownloadEvent.Failed:
            case DownloadEvent.Canceled:
              // A failed item counts as done and the next one starts, so the queue still
              // finishes; the finish event then reports the failure.
              _AtLeastOneDownloadFailedOrCanceled = true;

              // After a failure, the mask stays Valid only if a file from an earlier download
              // still exists at its path.
              if (File.Exists(mask.filePath))
              {
                mask.contentStatus = ContentStatus.Valid;
              }
              else
              {
                mask.contentStatus = ContentStatus.Invalid;
              }

              if (_Parent.DownloadContentFailed != null)
              {
                _Parent.DownloadContentFailed (mask.productId, (DownloadResult)data [ProductDownloader.DownloadResultKey]);
              }

              // The listener is detached from each finished downloader, so that downloader raises
              // no more events here.
              productDownloader.RemoveProgressListener (this);
              _NumDownloaded ++;

              if (_ContentsToDownload.Count > 0)
              {
                var nextContent = _ContentsToDownload.First.Value;
                _ContentsToDownload.RemoveFirst ();
                StartDownloadingContent (nextContent);
              }
              break;

            case DownloadEvent.Completed:
              string downloadTargetDirectory = productDownloader.DownloadTargetDirectory;

              // The downloaded file's name depends on the tech type: .osgb for "osg", .imbin for
              // everything else. It sits in the downloader's target directory.
              if (mask.techType == "osg")
              {
                mask.filePath = Path.Combine (downloadTargetDirectory, string.Format ("{0}.osgb", mask.tech));
              }
              else
              {
                mask.filePath = Path.Combine (downloadTargetDirectory, string.Format ("{0}.imbin", mask.tech));
              }

              mask.contentStatus = ContentStatus.Valid;

              productDownloader.RemoveProgressListener (this);
              _NumDownloaded ++;

              if (_ContentsToDownload.Count > 0)
              {
                var nextContent = _ContentsToDownload.First.Value;
                _ContentsToDownload.RemoveFirst ();
                StartDownloadingContent (nextContent);
              }
              break;
          }

          // Completion is checked after every event. It fires once the count of completed or
          // failed items reaches the total, which was lowered for skipped items.
          if (_NumDownloaded == _TotalDownloads)
          {
            _Parent.BulkDownloadsFinished ();

            if (_Parent.BulkDownloadContentFinished != null)
            {
              _Parent.BulkDownloadContentFinished (!_AtLeastOneDownloadFailedOrCanceled);
            }
          }
        }
        catch (Exception ex)
        {
          Log.ForContext ("TAG", TAG).Error (ex, string.Empty);
        }
      }
    }
  }
}
