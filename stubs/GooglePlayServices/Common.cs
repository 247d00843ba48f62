// Stand-in for Google Play services' client base (Xamarin.GooglePlayServices.Base/.Basement,
// Android.Gms.Common and Android.Gms.Common.Apis): GoogleApiClient with its Builder and callbacks,
// and ConnectionResult. Connect() answers on the main loop: OnConnected, or OnConnectionFailed
// with SERVICE_MISSING when the device has no Play services (env ANDROID_PLAY_SERVICES=off).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Serilog;

namespace Android.Gms.Common
{
	public partial class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;

		public ConnectionResult(int errorCode)
		{
			ErrorCode = errorCode;
		}

		public int ErrorCode { get; private set; }

		public override string ToString()
		{
			return "ConnectionResult{statusCode=" + ErrorCode + "}";
		}
	}
}

namespace Android.Gms.Common.Apis
{
	/// <summary>One API of Play services that a client can be built with (LocationServices.API).</summary>
	public sealed partial class Api : Java.Lang.Object
	{
		public Api(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public partial class GoogleApiClient : Java.Lang.Object
	{
		public partial interface IConnectionCallbacks : Android.Runtime.IJavaObject
		{
			void OnConnected(Bundle connectionHint);
			void OnConnectionSuspended(int cause);
		}

		public partial interface IOnConnectionFailedListener : Android.Runtime.IJavaObject
		{
			void OnConnectionFailed(Android.Gms.Common.ConnectionResult result);
		}

		readonly List<Api> _Apis;
		readonly List<IConnectionCallbacks> _Callbacks;
		readonly List<IOnConnectionFailedListener> _FailedListeners;
		volatile bool _Connected;

		GoogleApiClient(Builder builder)
		{
			_Apis = new List<Api>(builder.Apis);
			_Callbacks = new List<IConnectionCallbacks>(builder.Callbacks);
			_FailedListeners = new List<IOnConnectionFailedListener>(builder.FailedListeners);
		}

		public bool IsConnected
		{
			get { return _Connected; }
		}

		internal bool Has(Api api)
		{
			return _Apis.Contains(api);
		}

		static bool PlayServicesPresent
		{
			// Play services count as present unless the environment variable ANDROID_PLAY_SERVICES
			// is "off", in any letter case; the real client checks the device instead.
			get { return !string.Equals(System.Environment.GetEnvironmentVariable("ANDROID_PLAY_SERVICES"), "off", StringComparison.OrdinalIgnoreCase); }
		}

		public void Connect()
		{
			new Handler(Looper.MainLooper).Post(() => {
				if (_Connected)
					return;
				if (!PlayServicesPresent) {
					var result = new Android.Gms.Common.ConnectionResult(Android.Gms.Common.ConnectionResult.ServiceMissing);
					Log.ForContext("TAG", "GoogleApiClient").Information("Connect: {Result}", result);
					foreach (var listener in _FailedListeners)
						listener.OnConnectionFailed(result);
					return;
				}
				_Connected = true;
				foreach (var callbacks in _Callbacks)
					callbacks.OnConnected(null);
			});
		}

		public void Disconnect()
		{
			_Connected = false;
		}

		public partial class Builder : Java.Lang.Object
		{
			internal readonly List<Api> Apis = new List<Api>();
			internal readonly List<IConnectionCallbacks> Callbacks = new List<IConnectionCallbacks>();
			internal readonly List<IOnConnectionFailedListener> FailedListeners = new List<IOnConnectionFailedListener>();

			/// <summary>
			/// The context is ignored here, unlike the real Builder, which uses it to reach Play
			/// services on the device.
			/// </summary>
			public Builder(Context context)
			{
			}

			public Builder AddApi(Api api)
			{
				Apis.Add(api);
				return this;
			}

			public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
			{
				Callbacks.Add(listener);
				return this;
			}

			public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
			{
				FailedListeners.Add(listener);
				return this;
			}

			public GoogleApiClient Build()
			{
				return new GoogleApiClient(this);
			}
		}
	}
}
