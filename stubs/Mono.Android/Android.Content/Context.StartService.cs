// Stand-in for Android's Android.Content.Context (Mono.Android), its part that starts services:
// StartService creates the service the intent names (by class, or by its Java class name as
// Xamarin.Android gives it: the lower-cased namespace and the class name), once, and hands it
// the intent on the main loop.
using System;
using System.Collections.Generic;

namespace Android.Content
{
	public partial class Context
	{
		static readonly object _StartedServicesLock = new object();
		static readonly Dictionary<Type, Android.App.Service> _StartedServices = new Dictionary<Type, Android.App.Service>();
		static int _NextStartId;

		public virtual void StartService(Intent service)
		{
			if (service == null)
				throw new ArgumentNullException("service");
			var type = service.Component ?? ServiceTypeOf(service.ClassName);
			if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type) || type.IsAbstract) {
				Console.Error.WriteLine("StartService: no service of the app for " + (service.ClassName ?? service.Action ?? "(no component)"));
				return;
			}
			var intent = new Intent(service);
			new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => {
				Android.App.Service running;
				bool created = false;
				int startId;
				lock (_StartedServicesLock) {
					if (!_StartedServices.TryGetValue(type, out running)) {
						running = (Android.App.Service)Activator.CreateInstance(type);
						_StartedServices[type] = running;
						created = true;
					}
					startId = ++_NextStartId;
				}
				if (created)
					running.OnCreate();
				running.OnStart(intent, startId);
			});
		}

		/// <summary>Drops a stopped service; false when it was not running.</summary>
		internal static bool ForgetService(Android.App.Service service)
		{
			lock (_StartedServicesLock) {
				Android.App.Service running;
				if (!_StartedServices.TryGetValue(service.GetType(), out running) || running != service)
					return false;
				_StartedServices.Remove(service.GetType());
				return true;
			}
		}

		/// <summary>The service class of the loaded app whose Java name (or full name) is className.</summary>
		static Type ServiceTypeOf(string className)
		{
			if (string.IsNullOrEmpty(className))
				return null;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try {
					types = assembly.GetTypes();
				} catch (System.Reflection.ReflectionTypeLoadException e) {
					types = e.Types;
				}
				foreach (var type in types) {
					if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type))
						continue;
					var javaName = (type.Namespace ?? string.Empty).ToLowerInvariant() + "." + type.Name;
					if (javaName == className || type.FullName == className)
						return type;
				}
			}
			return null;
		}
	}
}
