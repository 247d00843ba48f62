using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using SelreBex.DrabetixNCAAFShared;
using SelreBex.MiscUtilsXamarin;
using Plugin.Permissions;
using Application = Android.App.Application;

namespace SelreBex.GarreRio
{
    public class BaseActivity : Android.Support.V4.App.FragmentActivity
    {
        public BaseActivity()
        {
        }

        /// <summary>
        /// Unbinding drawables and forcing both managed and Java collections releases bitmap memory
        /// held by the destroyed view tree.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewUtils.UnbindDrawables(Window.DecorView.FindViewById(Android.Resource.Id.Content));
            GC.Collect();
            Java.Lang.JavaSystem.Gc();
        }

        protected void KeepScreenOn()
        {
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Forwarded so Plugin.Permissions can complete its pending permission requests.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, String[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode,permissions,grantResults);
        }

        protected void ReleaseScreenOn()
        {
            Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }
    }
}
