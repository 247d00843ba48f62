/*
 * Reads device facts from Android build properties, storage statistics and the current process,
 * and converts between pixels and density-independent units. It also asks for runtime permissions
 * through the permissions plugin. The plural method calls the single one for each permission in
 * turn, so prompts come one after another. Failures are logged and turned into a returned status
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using System.Diagnostics;
using Android.OS;
using Plugin.Permissions.Abstractions;
using Permissions = Plugin.Permissions.CrossPermissions;
using System.Threading.Tasks;

namespace SelreBex.MiscUtilsXamarin
{
    public static class DeviceUtils
    {
        public static string GetCurrentPlatformUserFriendly()
        {
            return Android.OS.Build.Model;
        }

        public static bool IsSimulator()
        {
            // True only when a build fingerprint exists and the manufacturer string contains a
            // fixed marker; any other device reports false.
            string fingerprint = Android.OS.Build.Fingerprint;
            bool result = false;
            if (fingerprint != null)
            {
                result = Android.OS.Build.Manufacturer.Contains("Genymotion");
            }

            return result;
        }

        public static long GetFreeMemory()
        {
            System.Diagnostics.Process myProcess = System.Diagnostics.Process.GetCurrentProcess();
            // The value is the current process's private memory size in bytes.
            return myProcess.PrivateMemorySize64;
        }

        public static UInt64 GetFreeDiskSpace()
        {
            // Both disk methods measure the file system holding the external storage directory, in
            // bytes.
            Android.OS.StatFs statFs = new Android.OS.StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);

            // Available free bytes themselves
            return (ulong)statFs.AvailableBytes;
        }

        public static UInt64 GetTotalDiskSpace()
        {
            Android.OS.StatFs statFs = new Android.OS.StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);

            return (ulong)statFs.TotalBytes;
        }

        public static String GetOS()
        {
            return Android.OS.Build.VERSION.Release;
        }

        public static int ConvertPixelsToDp(Context context, float pixelValue)
        {
            // Truncates toward zero: at density 2.0, 3 px gives 1.5 and becomes 1 dp.
            return (int)(pixelValue / context.Resources.DisplayMetrics.Density);
        }

        public static int ConvertDpToPixels(Context context, float dpValue)
        {
            // Rounds to nearest with ties to even: at density 1.5, 1 dp gives 1.5 and becomes 2
            // px, while 3 dp gives 4.5 and becomes 4 px.
            return (int)Math.Round(dpValue * context.Resources.DisplayMetrics.Density);
        }

        public static async Task<PermissionStatus> RequestPermissionIfNeeded(Permission permission, Func<Permission, Task> displayPermissionRationaleAlert = null)
        {
            // Stays Unknown if the first check throws.
            var status = PermissionStatus.Unknown;
            try
            {
                status = await Permissions.Current.CheckPermissionStatusAsync(permission);
                if (status != PermissionStatus.Granted)
                {
                    // The rationale callback is awaited before the request only when the platform
                    // asks for a rationale and a callback is given.
                    if (await Permissions.Current.ShouldShowRequestPermissionRationaleAsync(permission) && displayPermissionRationaleAlert != null)
                    {
                        await displayPermissionRationaleAlert(permission);
                    }
                    var results = await Permissions.Current.RequestPermissionsAsync(permission);
                    // If the results lack this permission the indexer throws, and the status from
                    // the check is returned.
                    status = results[permission];
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.ForContext("TAG", "RequestPermissionIfNeeded").Error(ex, string.Empty);
            }
            return status;
        }

        public static async Task<List<Permission>> RequestPermissionsIfNeeded(Permission[] permissions, Func<Permission, Task> displayPermissionRationaleAlert = null)
        {
            var missingPermissions = new List<Permission>();
            try
            {
                // A null array is caught and logged, giving an empty list.
                foreach (var permission in permissions)
                {
                    var status = await RequestPermissionIfNeeded(permission, displayPermissionRationaleAlert);
                    if (status != PermissionStatus.Granted)
                    {
                        missingPermissions.Add(permission);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.ForContext("TAG", "RequestPermissionsIfNeeded").Error(ex, string.Empty);
            }
            return missingPermissions;
        }
    }
}
