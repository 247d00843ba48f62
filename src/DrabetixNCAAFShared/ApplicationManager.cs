/*
 * Abstract application root that a platform subclass completes. Its constructor registers itself
 * as the static Instance, configures logging and creates the view managers; startup then runs in
 * two stages. Init runs on the caller's thread and creates the notification, product and content
 * managers, the views and the face paint manager. LoadInitialData then runs BackgroundInit on a
 * thread pool task to wire up the remaining managers. Afterwards it routes events: a team change
 * resets masks and updates push notification properties, and a mask change resolves mask files and
 * hands them to the face paint manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Serilog;
using Serilog.Core;
using SelreBex.AuthenticationManagerXamarin;
using SelreBex.CachedHttpDownloaderXamarin;
using SelreBex.CameraManagerXamarin;
using SelreBex.FacePaintSDKXamarin;
using SelreBex.ValdaLio.Content;
using SelreBex.IMWebServicesAppActionXamarin;
using SelreBex.MiscUtilsXamarin;
using SelreBex.ValdaLio;
using SelreBex.ValdaLio.Gallery;
using SelreBex.ProductManagerXamarin;
using SelreBex.RecordManagerXamarin;
using SelreBex.RemoteNotificationManagerXamarin;
using SelreBex.SerilogMobileXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
    public abstract class ApplicationManager
    {
        #region Properties

        public DiehardFanContentManager ContentManager { get; private set; }

        public FacePaintManagerInternal FacePaintManager { get; private set; }

        public CameraManager CameraManager { get; protected set; }

        public AppActionManager AppActionManager { get; private set; }

        public ThemeManager ThemeManager { get; private set; }

        public PropertyTree PropertyTree { get; private set; }

        public RecordingManager RecordingManager { get; protected set; }

        public IProductManager ProductManager { get; protected set; }

        public bool IsCalibrated { get; set; }

        public bool IsInitialized { get; set; }

        public bool ShouldShowShareSuccess { get; set; }

        public SplashViewManager SplashViewManager { get; private set; }

        public TeamsViewManager TeamsViewManager { get; private set; }

        public CalibrationViewManager CalibrationViewManager { get; private set; }

        public MainViewManager MainViewManager { get; private set; }

        public SidebarViewManager SidebarViewManager { get; private set; }

        public ShareViewManager ShareViewManager { get; private set; }

        public MasksViewManager MasksViewManager { get; private set; }

        public AboutViewManager AboutViewManager { get; private set; }

        public SettingsViewManager SettingsViewManager { get; private set; }

        public MostDieHardSchoolViewManager MostDieHardSchoolViewManager { get; private set; }

        public GalleryViewManager GalleryViewManager { get; private set; }

        public AppInfoViewManager AppInfoViewManager { get; private set; }

        public AppInfoGeneralInfoViewManager AppInfoGeneralInfoViewManager { get; private set; }

        public AppInfoExplorerViewManager AppInfoExplorerViewManager { get; private set; }

        public AppInfoGeneralViewManager AppInfoGeneralViewManager { get; private set; }

        public AppInfoSettingsCenterViewManager AppInfoSettingsCenterViewManager { get; private set; }

        public AppInfoCurrentLookViewManager AppInfoCurrentLookViewManager { get; private set; }

        public AuthenticationManager AuthenticationManager { get; private set; }

        public GalleryManager GalleryManager { get; private set; }

        public IRemoteNotificationManager RemoteNotificationManager { get; protected set; }

        public Reachability Reachability { get; protected set; }

        public LoggingLevelSwitch LoggingLevelSwitch { get; protected set; }

        public abstract string AppVersion { get; }
        public abstract string AppVersionShort { get; }
        public abstract string AppVersionFull { get; }

        /// <summary>
        /// Filled by UpdateMasksToApply and consumed by ApplySelectedMasks, which clears it
        /// afterwards; OnCurrentTeamChanged also clears it.
        /// </summary>
        private List<MaskModel> MaskModelsToApply;

        /// <summary>
        /// Assigned in the constructor, so Instance returns the most recently constructed manager.
        /// </summary>
        protected static ApplicationManager _Instance;

        public Dictionary<string, string> GeoLocationData { get; set; }

        public bool IsAppForceClosed { get; set; }

		/// <summary>
		/// Preference key for the location prompt flag; the getter returns false when the
		/// preference has never been set.
		/// </summary>
		private readonly string HasUserBeenPromptedToEnableLocationKey = "HasUserBeenPromptedToEnableLocation";

        public bool HasUserBeenPromptedToEnableLocation
        {
            get
            {
                return PreferencesUtils.GetBoolPreference(HasUserBeenPromptedToEnableLocationKey, false);
            }

            set
            {
                PreferencesUtils.SetBoolPreference(HasUserBeenPromptedToEnableLocationKey, value);
            }
        }

        /// <summary>
        /// True when the user has turned off sharing their location in the settings.
        /// </summary>
        public bool UserLocationOptedOut
        {
            // SettingsViewManager is created in the constructor, so this can be read from
            // construction onward.
            get { return !SettingsViewManager.ShareLocation; }
        }

        #endregion


        protected ApplicationManager()
        {
            // Assigned first, so any manager built below that reads ApplicationManager.Instance
            // gets this object.
            _Instance = this;

            DrabetixNCAAFSharedConstants constants = DrabetixNCAAFSharedConstants.Constants;

            // Runs before any manager below is created, so log calls made while they are built
            // already go to the configured logger.
            InitializeLogger();

            PropertyTree = new PropertyTree();

            ThemeManager = new ThemeManager();

            SplashViewManager = new SplashViewManager(this);
            TeamsViewManager = new TeamsViewManager(this);
            CalibrationViewManager = new CalibrationViewManager(this);
            MainViewManager = new MainViewManager(this);
            SidebarViewManager = new SidebarViewManager(this);
            ShareViewManager = new ShareViewManager(this);
            MasksViewManager = new MasksViewManager(this);
            AboutViewManager = new AboutViewManager(this);
            GalleryViewManager = new GalleryViewManager(this);
            MostDieHardSchoolViewManager = new MostDieHardSchoolViewManager(this);
            SettingsViewManager = new SettingsViewManager(this);

            IsCalibrated = false;
            IsInitialized = false;
            ShouldShowShareSuccess = true;

            AppActionManager = new AppActionManager(constants.AppActionBrand);
            Reachability = new Reachability(constants.ReachabilityUrl, 5000);

            // The AppInfo managers exist only outside Production. In Production these properties
            // stay null, and callers must check before using them.
            if (DrabetixNCAAFSharedConstants.Constants.RuntimeEnvironment != RuntimeEnvironment.Production)
            {
                AppInfoViewManager = new AppInfoViewManager(this);
                AppInfoGeneralInfoViewManager = new AppInfoGeneralInfoViewManager(this);
                AppInfoExplorerViewManager = new AppInfoExplorerViewManager(this);
                AppInfoGeneralViewManager = new AppInfoGeneralViewManager(this);
                AppInfoSettingsCenterViewManager = new AppInfoSettingsCenterViewManager(this);
                AppInfoCurrentLookViewManager = new AppInfoCurrentLookViewManager(this);
            }
        }

        #region Initialization


        public static ApplicationManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// InitializeContentManager passes the current ProductManager to the new content manager,
        /// so InitializeProductManager must run before it. The face paint manager is only created
        /// here; InitializeFacePaintManager wires it up later, during BackgroundInit.
        /// </summary>
        public virtual void Init()
        {
            InitUnobservedTaskExceptionHandler();

            InitializeRemoteNotificationManager();
            InitializeProductManager();
            InitializeContentManager();
            InitializeViews();

            CreateFacePaintManager();
        }

        private static readonly string TAG = "ApplicationManager";

        private void InitUnobservedTaskExceptionHandler()
        {
            // Logs any faulted task whose exception was never observed, with an empty message and
            // the exception attached. Each call adds one more handler.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    Log.ForContext("TAG", TAG).Error(e.Exception, string.Empty);
                };
        }

        public void InitializeLogger()
        {
            string logFile = Path.Combine(DrabetixNCAAFSharedConstants.Constants.LogsDirectory, DrabetixNCAAFSharedConstants.Constants.LogFilenameFormat);
            LoggingLevelSwitch = new LoggingLevelSwitch(Serilog.Events.LogEventLevel.Information);

            // Production starts at Information and every other environment at Verbose; the switch
            // can still be changed at runtime through AppInfoSettingsCenterViewManager.
            if (DrabetixNCAAFSharedConstants.Constants.RuntimeEnvironment == RuntimeEnvironment.Production)
            {
                LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
            }
            else
            {
                LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Verbose;
            }

            // Both sinks accept everything from Verbose up, so the switch alone filters. {TAG:l}
            // prints, unquoted, the TAG property each caller attaches with ForContext. The file
            // sink caps each file at 10485760 bytes (10 × 1024 × 1024, i.e. 10 MiB) and keeps 31
            // files.
            Serilog.ILogger logger =
                new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LoggingLevelSwitch)
                .WriteTo.Console(Serilog.Events.LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss} {TAG:l}: [{Level}] {Message}{NewLine}{Exception}", null)
                .WriteTo.RollingFile(logFile, Serilog.Events.LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss} {TAG:l}: [{Level}] {Message}{NewLine}{Exception}", null, 10485760L, 31)
                .CreateLogger();
            // Replaces the global logger used by every Log.ForContext call in the app.
            Log.Logger = logger;

            Log.ForContext("TAG", TAG).Information("Launching application with Log Level set to {LogLevel}", LoggingLevelSwitch.MinimumLevel);
        }

        public virtual void InitializeUserDefaults()
        {
        }

        public abstract void InitializeAnalytics();
        public abstract void InitializeDeepLinkingHandler();
        public abstract void InitializeViews();
        public abstract void InitializeCaptureManager();
        public abstract void InitializeRecordingManager();
        public abstract void InitializeProductManager();
        public abstract void InitializeFacebookMessenger();
        public abstract void InitializeRemoteNotificationManager();

        /// <summary>
        /// InitializeFacePaintManager needs the FacePaintManager created in Init.
        /// InitializeGalleryManager passes AuthenticationManager to the gallery, so authentication
        /// must be set up just before it.
        /// </summary>
        public virtual void InitializeManagers()
        {
            InitializeFacePaintManager();
            InitializeCaptureManager();
            InitializeRecordingManager();
            InitializeAuthenticationManager();
            InitializeGalleryManager();
        }

        /// <summary>
        /// The handler is attached before Init, so a change reported while Init runs still reaches
        /// OnReachabilityChanged. Each call adds another subscription.
        /// </summary>
        public void InitializeReachability()
        {
            Reachability.ReachabilityChanged += OnReachabilityChanged;
            Reachability.Init();
        }

        public virtual void InitializeNotifications()
        {
            // Each mask change from the main view reaches OnCurrentMaskChanged, which loads the
            // mask files into the face paint manager on a background task.
            MainViewManager.CurrentMaskChangedCallBack += OnCurrentMaskChanged;
        }

        public virtual void InitializeLocationManager(Action<Dictionary<string, string>> updateAction) 
        {
            // The base only resets GeoLocationData to an empty dictionary and leaves updateAction
            // unused.
            GeoLocationData = new Dictionary<string, string>();
        }

        public virtual void InitializeFacePaintManager()
        {
            // Forwards the SDK's log messages and asset-loading events into Serilog under the
            // FacePaintSDK tag. Requires FacePaintManager to exist already, as created by
            // CreateFacePaintManager in Init.
            FacePaintManager.LogInfo += (s) =>
                {
                    Log.ForContext("TAG", "FacePaintSDK").Information(s);
                };

            FacePaintManager.LogWarning += (s) =>
                {
                    Log.ForContext("TAG", "FacePaintSDK").Warning(s);
                };

            FacePaintManager.LogError += (s) =>
                {
                    Log.ForContext("TAG", "FacePaintSDK").Error(s);
                };

            FacePaintManager.PreprocessingStarted += () =>
                {
                    Log.ForContext("TAG", "FacePaintSDK").Information("===== started asset loading ====");
                };

            FacePaintManager.PreprocessingFinished += () =>
                {
                    Log.ForContext("TAG", "FacePaintSDK").Information("===== finished asset loading ====");
                };

            FacePaintManager.TriggerFired += (s) =>
                {
                    Log.ForContext("TAG", "FacePaintSDK").Information("trigger fired: " + s);
                };

            FacePaintManager.SetThrottleInput(true);

            // Runs before the tracking model is set and Start is called, so the subclass's
            // slow-device adjustments are in place before the manager starts.
            OptimizeIfRunningOnSlowDevice();

            FacePaintManager.SetTrackingModel(GetTrackingModel());
            FacePaintManager.Start();
        }

        private void InitializeAuthenticationManager()
        {
            DrabetixNCAAFSharedConstants constants = DrabetixNCAAFSharedConstants.Constants;

            AuthenticationManager = new AuthenticationManager
                (constants.FacebookAppId, !constants.SkipAgePrompt, constants.MinimumAgeForPublicGallery);
        }

        private void InitializeGalleryManager()
        {
            DrabetixNCAAFSharedConstants constants = DrabetixNCAAFSharedConstants.Constants;

            GalleryManager = new GalleryManager
                (AuthenticationManager, constants.WebServicesAccessKeyId, constants.WebServicesAccessSharedSecret,
                    constants.LocalGalleryDirectory);
        }

        public virtual void InitializeContentManager()
        {
            // Subscribing here ties every team selection to the mask reset and notification update
            // in OnCurrentTeamChanged.
            ContentManager = new DiehardFanContentManager(ProductManager);
            ContentManager.CurrentTeamChanged += OnCurrentTeamChanged;
        }

        #endregion


        /// <summary>
        /// Returns at once. Reachability setup is posted to the UI thread, while BackgroundInit
        /// runs on the task. completeAction is then called on that pool thread, with null on
        /// success or with the exception BackgroundInit threw. Exceptions never leave the task:
        /// with a null completeAction they are dropped. If completeAction itself throws after
        /// success, the catch calls it a second time with that exception.
        /// </summary>
        public void LoadInitialData(Action<Exception> completeAction)
        {
            // repackage this in a Task that runs on the threadpool instead of the UIThread
            new Task(() =>
                {
                    MiscUtils.RunOnUIThread(() =>
                        {
                            InitializeReachability();
                        });

                    try
                    {
                        BackgroundInit();

                        if (completeAction != null)
                        {
                            completeAction(null);
                        }
                    }
                    catch (Exception e)
                    {
                        if (completeAction != null)
                        {
                            completeAction(e);
                        }
                    }
                }).Start();
        }

        /// <summary>
        /// Runs on the pool thread started by LoadInitialData. Managers come before notifications,
        /// whose subscription uses the MainViewManager built in the constructor; the cache is
        /// seeded last.
        /// </summary>
        protected virtual void BackgroundInit()
        {
            InitializeUserDefaults();

            InitializeAnalytics();
            InitializeManagers();
            InitializeNotifications();
            InitializeDeepLinkingHandler();

            SeedCache();
        }

        public virtual void DidEnterBackground()
        {
        }

        public virtual void WillEnterForeground()
        {
        }

        public virtual void OnActivated()
        {
        }

        public void SelectFirstMask()
        {
            MainViewManager.SelectFirstMask();
        }

        /// <summary>
        /// The Community flavor applies the list as a set only when it holds at least two masks;
        /// other flavors apply just the first mask whenever there is at least one. Example: a
        /// single queued mask is applied in a non-Community flavor but ignored in Community.
        /// </summary>
        public void ApplySelectedMasks()
        {
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.Community)
            {
                if (MaskModelsToApply != null
                    && MaskModelsToApply.Count > 1)
                {
                    MainViewManager.OnApplyMasks(MaskModelsToApply);
                }
            }
            else
            {
                if (MaskModelsToApply != null
                    && MaskModelsToApply.Count > 0)
                {
                    // if we get called with more than one mask it simply means we'll take the first on in the list, 
                    // as is the case when the app resumes from the background.
                    // You can't get more than 1 mask on diehard or pilot apps...
                    MainViewManager.OnMaskSelected(MaskModelsToApply[0]);
                }
            }

            // Cleared whether or not anything was applied, so each queued list is used at most
            // once.
            MaskModelsToApply = null;
        }

        public void UpdateMasksToApply(List<MaskModel> models)
        {
            // Keeps the caller's list by reference, so changes to that list before
            // ApplySelectedMasks runs are seen there.
            MaskModelsToApply = models;
        }

        private void SeedCache()
        {
            // Seeds the downloader's cache from the Seed folder inside the app's asset directory.
            CachedHttpDownloader.SeedCache(Path.Combine(FileSystemUtils.GetAssetDir(), "Seed"));
        }

        private void CreateFacePaintManager()
        {
            FacePaintManager = new FacePaintManagerInternal(DrabetixNCAAFSharedConstants.Constants.FacePaintSDKLicense);
        }

        /// <summary>
        /// Swaps filePath's extension for .imbin and then for .osgb. On the first file that exists,
        /// it rewrites filePath to that path and returns true; otherwise filePath is left unchanged
        /// and it returns false. Example: masks/a.png becomes masks/a.imbin if that file exists,
        /// else masks/a.osgb.
        /// </summary>
        private bool CheckTechFileExist(ref string filePath)
        {
            string[] TechFileExtensions = new[] {
                ".imbin",
                ".osgb"
            };

            foreach (string extension in TechFileExtensions)
            {
                string updatedPath = Path.ChangeExtension(filePath, extension);
                if (File.Exists(updatedPath))
                {
                    filePath = updatedPath;
                    return true;
                }
            }

            return false;
        }

        private void OnCurrentMaskChanged(List<MaskModel> masks)
        {
            Log.ForContext("TAG", TAG).Information("OnMaskChanged");
            // Lists of more than two masks are still processed; only the warning is logged.
            if (masks.Count > 2)
            {
                Log.ForContext("TAG", TAG).Warning("Masks being feed to FacePaintManager is greater than 2. This list was not designed keeping that in mind");
            }

            // File checks and SDK calls run on a pool thread. Exceptions are caught and logged
            // inside the task, so the returned task does not fault.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        List<string> masksPaths = new List<string>();
                        string effectPath = string.Empty;

                        foreach (MaskModel model in masks)
                        {
                            // Only one effect path is kept; if several models are effects, the
                            // last one wins.
                            if (model.isEffect)
                            {
                                effectPath = model.filePath;
                            }
                            else
                            {
                                string maskPath = model.filePath;
                                var exist = !string.IsNullOrEmpty(maskPath) && CheckTechFileExist(ref maskPath);

                                if (exist)
                                {
                                    // The model's filePath is rewritten in place to the resolved
                                    // extension, so the caller's MaskModel objects change too.
                                    model.filePath = maskPath;
                                    masksPaths.Add(model.filePath);
                                }
                                else
                                {
                                    Log.ForContext("TAG", TAG).Warning("Skipping applying mask because it's file doesn't exist. This shouldn't be");
                                }
                            }
                        }

                        // Called even with an empty list, for example when every mask file was
                        // missing.
                        FacePaintManager.SetFacePaintMasks(masksPaths);

                        // An effect with an empty path, or with no file under either extension,
                        // falls back to the named effect "None".
                        if (!string.IsNullOrEmpty(effectPath) && CheckTechFileExist(ref effectPath))
                        {
                            FacePaintManager.AddEffectWithFile(effectPath);
                        }
                        else
                        {
                            FacePaintManager.AddEffect("None");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.ForContext("TAG", TAG).Error(e, string.Empty);
                    }
                });
        }

        public abstract string GetTrackingModel();
        public abstract void Abort();

        protected virtual void OnReachabilityChanged(bool isReachable)
        {
            // Re-uploads the device token each time the network becomes reachable, once a remote
            // notification manager has been set.
            if (isReachable && RemoteNotificationManager != null)
            {
                RemoteNotificationManager.UploadDeviceToken();
            }
        }

        private static readonly string REMOTE_NOTIFICATION_TEAM_ID_KEY = "teamId";

        /// <summary>
        /// A null team is ignored. Otherwise the queued masks are dropped, so a later
        /// ApplySelectedMasks cannot override the first-mask selection with the previous team's
        /// masks. The team id is stored before the token upload so that the upload carries it.
        /// </summary>
        private void OnCurrentTeamChanged()
        {
            if (ContentManager.CurrentTeam != null)
            {
                MainViewManager.OnCurrentTeamChanged();
                MaskModelsToApply = null;
                SelectFirstMask();

                MainViewManager.ShouldShowAnimatedCheersView = true;
                // Dereferences RemoteNotificationManager without a check, so
                // InitializeRemoteNotificationManager in Init must have set it before any team
                // change.
                RemoteNotificationManager.AddCustomProperty(REMOTE_NOTIFICATION_TEAM_ID_KEY, ContentManager.CurrentTeam.id);
                RemoteNotificationManager.UploadDeviceToken();
            }
        }

        protected abstract void OptimizeIfRunningOnSlowDevice();
    }
}
