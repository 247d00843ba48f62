/*
 * Turns each mask in the main view manager's current mask list into label/value string rows for
 * the current-look view. OnCreate creates the row list and must run before OnEnter, because
 * OnEnter clears that list and rebuilds it after storing the view controller. OnExit drops the
 * controller, and the exit button asks it to dismiss.
 */
using System.Collections.Generic;
using SelreBex.ValdaLio.Content;

namespace SelreBex.DrabetixNCAAFShared
{
	public class AppInfoCurrentLookViewManager
	{
		private readonly ApplicationManager _ApplicationManager;
		private IAppInfoCurrentLookViewController _ViewController;
		
		public AppInfoCurrentLookViewManager(ApplicationManager applicationManager)
		{
			_ApplicationManager = applicationManager;
		}
		
		public void OnEnter(IAppInfoCurrentLookViewController viewController)
		{
			_ViewController = viewController;

			LoadCurrentLookItems();
		}
		
		public void OnCreate ()
		{
			CurrentLookItems = new List<KeyValuePair<string,string>>();
		}
		
		public void OnExit()
		{
			_ViewController = null;
		}
		
		public void OnExitButtonTapped()
		{
			// Only valid between OnEnter and OnExit, because OnExit sets the controller to null.
			_ViewController.Dismiss();
		}

		void LoadCurrentLookItems ()
		{
			// A null mask list leaves the list empty. Each OnEnter lists the current masks afresh.
			CurrentLookItems.Clear ();
			List<MaskModel> masks = _ApplicationManager.MainViewManager.CurrentMasks;

			// Numbers the header rows from zero, so two masks get "Mask 0" and "Mask 1".
			int maskCount = 0;
			
			if (masks != null) 
			{
				foreach (var m in masks) 
				{
					// Each mask adds 14 rows: this header row with an empty value, nine mask
					// fields and four content pack fields. Two masks therefore give 28 rows.
					CurrentLookItems.Add (new KeyValuePair<string, string> ("Mask " + maskCount.ToString (), string.Empty));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("id", m.id));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("name", m.name));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("description", m.description));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("order", m.order.ToString ()));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("dateModified", m.dateModified.ToString ()));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("thumbnail", m.thumbnailUrl));	
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("category", m.category));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("tech", m.tech));	
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("filePath", m.filePath));
					
					// The four contentPack rows each read the object behind m.pack, cast to
					// ContentPackModel.
					CurrentLookItems.Add (new KeyValuePair<string, string> ("contentPack id", (m.pack.Target as ContentPackModel).id));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("contentPack name", (m.pack.Target as ContentPackModel).name));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("contentPack type", (m.pack.Target as ContentPackModel).productType.ToString ()));
					
					CurrentLookItems.Add (new KeyValuePair<string, string> ("contentPack price", (m.pack.Target as ContentPackModel).formattedPrice));
					
					maskCount++;
				}
			}
		}

		public List<KeyValuePair<string, string>> CurrentLookItems
		{
			get; set;
		}
	}
}
