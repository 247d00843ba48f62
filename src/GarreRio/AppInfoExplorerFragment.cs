/*
 * Lets the user browse a list of entries served by the shared AppInfoExplorerViewManager and open
 * images or text files from it. Creating the view calls OnCreate and then OnEnter(this), which
 * makes this fragment the manager's controller; destroying the view calls OnExit. A tap hands the
 * chosen entry's Value to UpdatePath. The manager can then call back ReloadData to rebuild the
 * list, or DisplayImage or DisplayText to push a viewer fragment. Each viewer replaces
 * settings_container and goes on the back stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelreBex.DrabetixNCAAFShared;

namespace SelreBex.GarreRio
{
    public class AppInfoExplorerFragment : ListFragment, IAppInfoExplorerViewController
    {
        public AppInfoExplorerFragment ()
        {
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // OnCreate and OnEnter run before ExplorerItems is read, so the adapter sees the
            // manager's current list.
            ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.OnCreate();
            ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.OnEnter(this);

            // The resource id is 0 because GetView builds its own TextView instead of inflating a
            // layout.
            ListAdapter = new AppInfoExplorerAdapter(this.Activity, 0, ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.ExplorerItems);

            return base.OnCreateView (inflater, container, savedInstanceState);
        }

        public override void OnDestroyView ()
        {
            base.OnDestroyView ();

            ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.OnExit();
        }

        public override void OnListItemClick (ListView l, View v, int position, long id)
        {
            // The position indexes the manager's list directly, which works because the adapter
            // was built from that same list. Key is what is shown and Value is what is passed on.
            var selection = ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.ExplorerItems[position].Value;
            ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.UpdatePath(selection);
        }

        public class ImageFragment : Fragment
        {
            /// <summary>
            /// The Arguments key under which DisplayImage passes the file path.
            /// </summary>
            public static string IMAGE_FILE_PATH_KEY = "ImageFilePath";

            ImageView _RootView;

            public ImageFragment ()
            {
            }

            public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var arguments = this.Arguments;
                var path = arguments.GetString (IMAGE_FILE_PATH_KEY);

                _RootView = new ImageView (this.Activity);
                _RootView.SetScaleType (ImageView.ScaleType.FitCenter);
                // DecodeFile reads the whole bitmap into memory. If the file cannot be decoded it
                // returns null, and the view stays empty.
                _RootView.SetImageBitmap (BitmapFactory.DecodeFile (path));
                _RootView.SetBackgroundColor (Color.LightGray);

                return _RootView;
            }

            public override void OnDestroyView ()
            {
                base.OnDestroyView ();

                // After a failed decode there is no drawable or no bitmap, and nothing to recycle.
                var drawable = _RootView.Drawable as Android.Graphics.Drawables.BitmapDrawable;
                // The bitmap is detached before it is recycled, so the view never draws a recycled
                // bitmap.
                _RootView.SetImageBitmap (null);
                drawable?.Bitmap?.Recycle ();

                // Both the .NET and the Java collectors are asked to run, so the bitmap's memory
                // is freed promptly.
                System.GC.Collect ();
                Java.Lang.JavaSystem.Gc ();
            }
        }

        public class TextFragment : Fragment
        {
            public static string TEXT_FILE_PATH_KEY = "TextFilePath";

            ScrollView _RootView;

            public TextFragment ()
            {
            }

            public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var arguments = this.Arguments;
                var path = arguments.GetString (TEXT_FILE_PATH_KEY);

                _RootView = new ScrollView (this.Activity);

                var textView = new TextView (this.Activity);
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing. The whole file is loaded at once.
                using (var file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var stream = new StreamReader(file))
                {
                    textView.Text = stream.ReadToEnd ();
                }
                _RootView.AddView (textView);

                return _RootView;
            }
        }

        public class AppInfoExplorerAdapter : ArrayAdapter
        {
            List<KeyValuePair<string, string>> _TableItems;
            Context _Context;

            /// <summary>
            /// The cast below requires a List&lt;KeyValuePair&lt;string, string&gt;&gt;; any other
            /// list type throws InvalidCastException.
            /// </summary>
            public AppInfoExplorerAdapter (Context context, int resource, System.Collections.IList objects) 
                : base (context, resource, objects)
            {
                this._Context = context;
                this._TableItems = (List<KeyValuePair<string, string>>)objects;
            }

            /// <summary>
            /// Builds a new TextView with the entry's Key on every call; convertView is not reused.
            /// </summary>
            public override View GetView (int position, View convertView, ViewGroup parent)
            {
                //Returns the view for a specific item on the list
                String cellValue = _TableItems [position].Key;
                return new TextView (_Context) { Text = cellValue };
            }
        }

        /// <summary>
        /// No-op: nothing in this fragment needs closing for the manager.
        /// </summary>
        void IAppInfoExplorerViewController.Dismiss()
        {
        }

        void IAppInfoExplorerViewController.ReloadData()
        {
            // Builds a new adapter from the manager's current items, so changes to the list show
            // up.
            ListAdapter = new AppInfoExplorerAdapter(this.Activity, 0, ApplicationManagerAndroid.Instance.AppInfoExplorerViewManager.ExplorerItems);
        }

        void IAppInfoExplorerViewController.DisplayImage(string path)
        {
            var arguments = new Bundle ();
            arguments.PutString (ImageFragment.IMAGE_FILE_PATH_KEY, path);

            var imageFragment = new ImageFragment ();
            imageFragment.Arguments = arguments;

            // AddToBackStack lets Back return from the viewer to the list.
            FragmentManager.BeginTransaction ()
                .Replace (Resource.Id.settings_container, imageFragment)
                .AddToBackStack (null)
                .Commit ();
        }

        void IAppInfoExplorerViewController.DisplayText(string path)
        {
            var arguments = new Bundle ();
            arguments.PutString (TextFragment.TEXT_FILE_PATH_KEY, path);

            var textFragment = new TextFragment ();
            textFragment.Arguments = arguments;

            FragmentManager.BeginTransaction ()
                .Replace (Resource.Id.settings_container, textFragment)
                .AddToBackStack (null)
                .Commit ();
        }
    }
}
