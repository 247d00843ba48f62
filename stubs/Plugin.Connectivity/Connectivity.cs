// Stand-in for Xam.Plugin.Connectivity (Plugin.Connectivity): the phone is online over Wi-Fi.
// Whether the app's servers answer is for the app to find out (its Reachability probe).
using System;
using System.Collections.Generic;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
	public enum ConnectionType
	{
		Cellular,
		WiFi,
		Desktop,
		Wimax,
		Other,
		Bluetooth,
	}

	public class ConnectivityChangedEventArgs : EventArgs
	{
		public bool IsConnected { get; set; }
	}

	public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

	public interface IConnectivity : IDisposable
	{
		bool IsConnected { get; }
		IEnumerable<ConnectionType> ConnectionTypes { get; }
		event ConnectivityChangedEventHandler ConnectivityChanged;
	}
}

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		static readonly Lazy<IConnectivity> _Implementation = new Lazy<IConnectivity>(() => new ConnectivityImplementation());

		public static IConnectivity Current
		{
			get { return _Implementation.Value; }
		}
	}

	public class ConnectivityImplementation : IConnectivity
	{
		/// <summary>
		/// Always true here, and ConnectivityChanged is never raised, unlike the plugin, which
		/// reports the device's real network state.
		/// </summary>
		bool _IsConnected = true;

		public bool IsConnected
		{
			get { return _IsConnected; }
		}

		public IEnumerable<ConnectionType> ConnectionTypes
		{
			get {
				if (_IsConnected)
					yield return ConnectionType.WiFi;
			}
		}

		public event ConnectivityChangedEventHandler ConnectivityChanged;

		public void Dispose()
		{
		}
	}
}
