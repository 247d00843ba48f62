// Stand-in for Plugin.Permissions: the runtime permissions the app asks for. The user of this
// phone grants what the app requests; before a request a permission's status is Unknown, as on a
// fresh install.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission
	{
		Unknown,
		Calendar,
		Camera,
		Contacts,
		Location,
		Microphone,
		Phone,
		Photos,
		Reminders,
		Sensors,
		Sms,
		Storage,
		Speech,
		LocationAlways,
		LocationWhenInUse,
		MediaLibrary,
	}

	public enum PermissionStatus
	{
		Denied,
		Disabled,
		Granted,
		Restricted,
		Unknown,
	}

	public interface IPermissions
	{
		Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
		Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
		Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
	}
}

namespace Plugin.Permissions
{
	public static class CrossPermissions
	{
		public static IPermissions Current
		{
			get { return PermissionsImplementation.Current; }
		}
	}

	public class PermissionsImplementation : IPermissions
	{
		static readonly PermissionsImplementation _Current = new PermissionsImplementation();

		readonly Dictionary<Permission, PermissionStatus> _Statuses = new Dictionary<Permission, PermissionStatus>();

		public static PermissionsImplementation Current
		{
			get { return _Current; }
		}

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
		{
			lock (_Statuses) {
				PermissionStatus status;
				if (!_Statuses.TryGetValue(permission, out status))
					status = PermissionStatus.Unknown;
				return Task.FromResult(status);
			}
		}

		/// <summary>A rationale is shown only after the user has denied once; this user never denies.</summary>
		public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
		{
			lock (_Statuses)
				return Task.FromResult(_Statuses.ContainsKey(permission) && _Statuses[permission] == PermissionStatus.Denied);
		}

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			var results = new Dictionary<Permission, PermissionStatus>();
			lock (_Statuses) {
				foreach (var permission in permissions) {
					_Statuses[permission] = PermissionStatus.Granted;
					results[permission] = PermissionStatus.Granted;
				}
			}
			return Task.FromResult(results);
		}

		/// <summary>The activity forwards the system's answer here; requests are answered at once, so nothing waits for it.</summary>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}
	}
}
