/*
 * Turns taps on an info-and-settings screen into actions on the shared ApplicationManager:
 * reloading the current team's manifest, changing the live log level, clearing stored data
 * folders, wiping user defaults, forcing a crash or quitting. The view controller is held only
 * between OnEnter and OnExit. Handlers that call the controller (exit, delete-all and wipe)
 * therefore rely on OnEnter having run first, since OnExit sets it back to null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Serilog;
using Serilog.Events;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
    public class AppInfoSettingsCenterViewManager
    {
        private static readonly string TAG = "AppInfoSettingsCenterViewManager";

        private readonly ApplicationManager _ApplicationManager;

        /// <summary>
        /// Non-null only between OnEnter and OnExit; OnExitButtonTapped,
        /// OnDeleteAllDataButtonClicked and OnWipeUserDefaultsButtonClicked dereference it without
        /// a check.
        /// </summary>
        private IAppInfoSettingsCenterViewController _ViewController;

        public AppInfoSettingsCenterViewManager(ApplicationManager applicationManager)
        {
            _ApplicationManager = applicationManager;
        }

        public void OnEnter(IAppInfoSettingsCenterViewController viewController)
        {
            _ViewController = viewController;
        }

        public void OnExit()
        {
            _ViewController = null;
        }

        public void OnExitButtonTapped()
        {
            _ViewController.Dismiss();
        }

        public void OnRefreshManifestButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnRefreshManifestButtonClicked");
            // Reloads the manifest for whatever team is current at tap time, read from the same
            // content manager that performs the load.
            _ApplicationManager.ContentManager.LoadManifestForTeam(_ApplicationManager.ContentManager.CurrentTeam);
        }

        public void OnLogLevelChanged(LogEventLevel loglevel)
        {
            Log.ForContext("TAG", TAG).Information("OnLogLevelChanged");
            Log.ForContext("TAG", TAG).Information("-->{0}", loglevel);
            // InitializeLogger builds the global logger with MinimumLevel.ControlledBy on this
            // switch, so the new level applies to all later log calls without rebuilding the
            // logger.
            _ApplicationManager.LoggingLevelSwitch.MinimumLevel = loglevel;
        }

        public void OnDeleteAllDataButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnDeleteAllDataButtonClicked");
            try
            {
                // Folders are cleared in this order. A failure on a single entry is caught inside
                // DeleteFilesUnderPath and does not stop the rest, but an exception from a path
                // getter skips every later folder and the wipe.
                DeleteFilesUnderPath(FileSystemUtils.GetPublicDataPath());
                DeleteFilesUnderPath(FileSystemUtils.GetCacheDir());
                DeleteFilesUnderPath(FileSystemUtils.GetOfflineDataDir());
                DeleteFilesUnderPath(FileSystemUtils.GetTemporaryDataPath());
                DeleteFilesUnderPath(FileSystemUtils.GetPrivateDataPath());
                // User defaults are wiped only after every folder pass has returned.
                _ViewController.WipeUserDefaults();
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Information("Delete all data exception: {error}", e.Message);
            }
        }

        /// <summary>
        /// Empties a folder but keeps the folder itself: subfolders are deleted recursively and
        /// files one by one. A missing path returns at once, and an entry that fails is logged as a
        /// warning and skipped, so the remaining entries are still tried.
        /// </summary>
        private static void DeleteFilesUnderPath(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            IEnumerable<string> items = Directory.EnumerateFileSystemEntries(path);
            foreach (string item in items)
            {
                try
                {
                    if (Directory.Exists(item))
                    {
                        Directory.Delete(item, true);
                    }
                    else if (File.Exists(item))
                    {
                        File.Delete(item);
                    }
                }
                catch (Exception e)
                {
                    Log.ForContext("TAG", TAG).Warning("Delete: item exception: {error}", e.Message);
                }
            }
        }

        public void OnWipeUserDefaultsButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnWipeUserDefaultsButtonClicked");
            _ViewController.WipeUserDefaults();
        }

        public void OnSimulateCrashButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnSimulateCrashButtonClicked");
            // Thrown on purpose and not caught here, so it propagates out of the tap handler.
            throw new Exception("Everything is ok. This is just a test crash.");
        }

        public void OnQuitAppButtonClicked()
        {
            Log.ForContext("TAG", TAG).Information("OnQuitAppButtonClicked");
            _ApplicationManager.Abort();
        }
    }
}
