/*
 * Connects a masks screen's view controller to the rest of the app. OnEnter attaches the
 * controller and OnExit clears it, and close and selection events dismiss it only while it is
 * attached. Picking a mask logs its name and id, wraps it in a one-item list and hands that list
 * to the main view manager's OnApplyMasks before the screen is dismissed.
 */
using Flurry.Analytics.Portable;
using SelreBex.ValdaLio.Content;
using SelreBex.MiscUtilsXamarin;
using Serilog;

namespace SelreBex.DrabetixNCAAFShared
{
    public class MasksViewManager
    {
        private readonly ApplicationManager _ApplicationManager;
        /// <summary>
        /// Null outside the OnEnter/OnExit window, so late events are still logged but leave the UI
        /// alone.
        /// </summary>
        private IMasksViewController _ViewController;

        public MasksViewManager ( ApplicationManager applicationManager )
        {
            _ApplicationManager = applicationManager;
        }

        public void OnEnter ( IMasksViewController viewController )
        {
            _ViewController = viewController;
        }

        public void OnExit ()
        {
            _ViewController = null;
        }

        public void OnClose ()
        {
            AnalyticsApi.LogEvent ( "Masks-Close" );

            if ( _ViewController != null )
            {
                _ViewController.Dismiss ();
            }
        }

        /// <summary>
        /// mask must not be null, because its name and id are read for analytics first.
        /// </summary>
        public void OnMaskSelected ( MaskModel mask )
        {
            // Record Analytics
            AnalyticsApi.LogEvent ( "Masks-MaskSelected", new System.Collections.Generic.Dictionary<string, string> {
                    { "Name", mask.name },
                    { "ID", mask.id }
            } );

            // Apply mask
            var selectedMasks = new System.Collections.Generic.List<MaskModel> { mask };
            _ApplicationManager.MainViewManager.OnApplyMasks ( selectedMasks );

            // Dismiss controller
            if ( _ViewController != null )
            {
                _ViewController.Dismiss ();
            }

        }
    }
}
