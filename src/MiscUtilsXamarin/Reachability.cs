/*
 * Tracks whether a test URL answers, not just whether the device reports a connection. Init
 * subscribes to platform connectivity events and checks once with the current state. A disconnect
 * sets IsReachable false at once, while a connect starts a background HTTP request that sets it
 * true only on a 200 response within the timeout. IsReachable raises ReachabilityChanged only when
 * the value actually changes, and invokes handlers on a thread-pool task.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace SelreBex.MiscUtilsXamarin
{
	public class Reachability
	{
		private static readonly String TAG = "Reachability";

		public Action<Boolean> ReachabilityChanged;
		private Boolean _IsTesting = false;
		private Boolean _IsReachable = false;
		private readonly String _ReachabilityUrl;
		private readonly Int32 _TimeoutMs;

		public Reachability(String reachabilityUrl,Int32 timeoutMs=5000)
		{
			_ReachabilityUrl = reachabilityUrl;
			_TimeoutMs = timeoutMs;
		}

		public Boolean IsReachable 
		{
			get { 
				return _IsReachable;
			}
			protected set {
				if (_IsReachable != value) {
					_IsReachable = value;
					RaiseReachabilityChangedEvent ();
				}
			}
		}

		public Boolean IsConnected {
			get { 
				return CrossConnectivity.Current.IsConnected;
			}
		}

		public void Init() 
		{
			CrossConnectivity.Current.ConnectivityChanged += (sender, e) => ConnectivityChanged(e.IsConnected);
			ConnectivityChanged(CrossConnectivity.Current.IsConnected);
		}
			
		public void RaiseReachabilityChangedEvent() 
		{
			Serilog.Log.ForContext ("TAG", TAG, false).Information ("Reachability changed to: {0}",IsReachable);
			if (ReachabilityChanged != null) {
				Task.Factory.StartNew(() => {
					try {
						if (ReachabilityChanged != null)
							ReachabilityChanged.Invoke(IsReachable);
					}
					catch (Exception e) {
						Serilog.Log.ForContext ("TAG", TAG, false).Error(e, "");						
					}
				});
			}
		}

		/// <summary>
		/// True only when the URL test last succeeded and the connection types include WiFi or
		/// WiMAX.
		/// </summary>
		public Boolean HasBroadbandConnection() {
			if (!IsReachable)
				return false;

			var connectionTypes = new List<ConnectionType> (CrossConnectivity.Current.ConnectionTypes);
			return (connectionTypes.Contains (ConnectionType.WiFi) ||
				connectionTypes.Contains (ConnectionType.Wimax));
		}

		private void ConnectivityChanged(Boolean isConnected) {
			if (isConnected) {
				// Only one test runs at a time. A connect event that arrives during a test starts
				// no new test, and the running test's result stands.
				if (!_IsTesting) {
					_IsTesting = true;
					var request = WebRequest.CreateHttp (_ReachabilityUrl);
					request.Timeout = _TimeoutMs;
					request.ReadWriteTimeout = _TimeoutMs;
					request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);

					Task.Factory.StartNew(async () => {

						try {
							var httpTask = request.GetResponseAsync();
							// Observes the fault of a request abandoned by the timeout, so its
							// exception is logged rather than left unobserved.
							httpTask.ContinueWith((t) => {
								if (t.Exception != null) {
									Serilog.Log.ForContext ("TAG", TAG, false).Error (t.Exception, "Reachability test failed.");
								}
							}, TaskContinuationOptions.OnlyOnFaulted);
													
							// The race against Task.Delay enforces the time limit, since
							// request.Timeout does not bound GetResponseAsync.
							var firstTask = await Task.WhenAny( httpTask, Task.Delay(_TimeoutMs));
							
							if (firstTask == httpTask) {
								try {
									await httpTask;
									// Error statuses such as 404 throw a WebException and are
									// caught below. A non-error status other than 200, such as
									// 204, falls through to unreachable.
									using(var httpResponse = (HttpWebResponse)httpTask.Result)
										if (httpResponse.StatusCode == HttpStatusCode.OK) 
										{
											httpResponse.Close();
											IsReachable = true;
											_IsTesting = false;
											return;
										}
								}
								catch(Exception e) {
									Serilog.Log.ForContext ("TAG", TAG, false).Error (e, "Reachability test failed.");
								}
							}
							else {
								request.Abort ();
								Serilog.Log.ForContext ("TAG", TAG, false).Error ("Reachability test timeout.");
							}
						}
						catch(Exception e) {
							Serilog.Log.ForContext ("TAG", TAG, false).Error (e, "Reachability test failed.");
						}
						IsReachable = false;
						_IsTesting = false;
					});
				}
			} else {
				IsReachable = false;
			}
		}
	}
}
