/*
 * Lets a view browse the app's public data folder one directory at a time. Each entry becomes a
 * display-name/full-path pair, and image or text files open through the view controller. OnCreate
 * sets RootPath and builds the first listing, so it must run before UpdatePath, because
 * SetDirectory measures every path against RootPath. UpdatePath opens directories, shows png/jpg
 * files as images and txt/log/json files as text, and ignores any other file.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
	public class AppInfoExplorerViewManager
	{
		private IAppInfoExplorerViewController _ViewController;
		private static readonly string TAG = "AppInfoExplorerViewManager";

		public AppInfoExplorerViewManager(ApplicationManager applicationManager)
		{
		}
		
		public void OnEnter(IAppInfoExplorerViewController viewController)
		{
			_ViewController = viewController;
		}
		
		public void OnCreate()
		{
			RootPath = FileSystemUtils.GetPublicDataPath();
			ExplorerItems = new List<KeyValuePair<string, string>>();
			SetDirectory (RootPath);
		}
		
		public void OnExit()
		{
			_ViewController = null;
		}
		
		public void OnExitButtonTapped()
		{
			_ViewController.Dismiss();
		}

		public void UpdatePath (string path)
		{
			if (Directory.Exists (path)) 
			{
				SetDirectory (path);	
			}
			else
			{
				// Takes the extension without its dot, so "logs/app.JSON" gives "JSON", which then
				// matches "json" because the comparisons ignore case.
				string ext = Path.GetExtension (path).Replace (".", string.Empty);
				if(string.Equals(ext, "png", System.StringComparison.OrdinalIgnoreCase) 
				   || string.Equals(ext, "jpg", System.StringComparison.OrdinalIgnoreCase))
				{
					_ViewController.DisplayImage(path);
				}else if(string.Equals(ext, "txt", System.StringComparison.OrdinalIgnoreCase) 
				   || string.Equals(ext, "log", System.StringComparison.OrdinalIgnoreCase) 
				   || string.Equals(ext, "json", System.StringComparison.OrdinalIgnoreCase))
				{
					_ViewController.DisplayText(path);
				}
			}
		}
		
		private void SetDirectory (string directory)
		{
			try{
				// Any exception from reading the directory is caught below and logged, and the
				// existing ExplorerItems stay in place.
				IEnumerable<string> dirList = Directory.EnumerateFileSystemEntries (directory);

				// Paths shorter than the root, such as the root's own parent reached through its
				// "[..]" row, are refused. This return also skips ReloadData, so the view keeps
				// showing the root.
				if (directory.Length < RootPath.Length) 
					return;

				// Shows the path relative to the root. With root "/data/pub", the path
				// "/data/pub/logs" gives "/logs", and the root itself gives "", which becomes "/".
				Title = directory.Substring (RootPath.Length);
				Title = Title.Length > 0 ? Title : "/";
				
				ExplorerItems = new List<KeyValuePair<string, string>>();
				
				// The first row always points to the parent directory, so the user can go back up.
				ExplorerItems.Add(new KeyValuePair<string, string>("[..]", Path.GetDirectoryName(directory)));
				
				foreach(var item in dirList)
				{
					if(Directory.Exists(item))
					{
						// Directory names are wrapped in brackets so they stand apart from file
						// rows.
						ExplorerItems.Add(new KeyValuePair<string, string>(string.Format("[{0}]", new DirectoryInfo(item).Name), item));	
					}
					else if(File.Exists(item))
					{
						ExplorerItems.Add(new KeyValuePair<string, string>(Path.GetFileName(item), item));	
					}
				}
				
			}
			catch(Exception e)
			{
				Serilog.Log.ForContext("TAG", TAG).Error(e, "File access exception");
			}

			// Runs after a caught exception too. During OnCreate no controller is attached yet, so
			// no reload happens then.
			if (_ViewController != null) 
			{
				_ViewController.ReloadData ();
			}

		}

		//Contains the name and the path of the item
		public List<KeyValuePair<string, string>> ExplorerItems
		{
			get; set;
		}
		
		public string RootPath
		{
			get; set;
		}

		public string Title
		{
			get; set;
		}
	}
}
