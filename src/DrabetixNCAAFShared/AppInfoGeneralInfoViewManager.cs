/*
 * Builds fixed label/value rows about the build and purchases once, in OnCreate. The rows are the
 * API base URL, full version, change set, labels and purchased product ids. OnEnter and OnExit
 * only attach and detach the view controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreBex.DrabetixNCAAFShared
{
	public class AppInfoGeneralInfoViewManager
	{
		private readonly ApplicationManager _ApplicationManager;
		private IAppInfoGeneralInfoViewController _ViewController;
		
		public AppInfoGeneralInfoViewManager(ApplicationManager applicationManager)
		{
			_ApplicationManager = applicationManager;
		}
		
		public void OnCreate ()
		{
			GeneralInfoItems = new List<KeyValuePair<string,string>> ();
			GeneralInfoItems.Add (new KeyValuePair<string, string> ("URL:", SelreBex.ValdaLio.SportsBallConstants.ApiBaseUrl));	
			GeneralInfoItems.Add (new KeyValuePair<string, string> ("Version:", _ApplicationManager.AppVersionFull));
			GeneralInfoItems.Add (new KeyValuePair<string, string> ("Change Set:", DrabetixNCAAFSharedConstants.Constants.AppChangeSet));
			// Joins the labels with newlines so each one shows on its own line within a single
			// row.
			GeneralInfoItems.Add (new KeyValuePair<string, string> ("Labels:", string.Join("\n", DrabetixNCAAFSharedConstants.Constants.AppLabels)));
			// Lists each available product id on its own line, and an empty product list gives an
			// empty value. The rows are built only in OnCreate, so products that change later show
			// only after the manager is created again.
			GeneralInfoItems.Add (new KeyValuePair<string, string> ("Purchased:", 
				string.Join("\n", 
					(from v in _ApplicationManager.ContentManager.GetAvailableProducts() select v.productId).ToArray()	)
				)
			);
		}
		
		public void OnEnter(IAppInfoGeneralInfoViewController viewController)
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
		
		public List<KeyValuePair<string, string>> GeneralInfoItems
		{
			get; set;
		}		
	}
}
