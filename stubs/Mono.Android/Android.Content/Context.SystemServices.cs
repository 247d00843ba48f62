// Stand-in for Android's Android.Content.Context (Mono.Android): the system services by name.
// Each service is registered here once; Context.GetSystemService(name) gives it.
using System;
using System.Collections.Generic;

namespace Android.Content
{
	public partial class Context
	{
		static readonly object _ServicesLock = new object();
		static readonly Dictionary<string, Func<Context, Java.Lang.Object>> _Services = new Dictionary<string, Func<Context, Java.Lang.Object>> {
		};

		/// <summary>Makes the service of that name come from the factory (for the parts that provide services).</summary>
		public static void RegisterSystemService(string name, Func<Context, Java.Lang.Object> factory)
		{
			lock (_ServicesLock)
				_Services[name] = factory;
		}

		partial void GetSystemServiceCore(string name, ref Java.Lang.Object service)
		{
			Func<Context, Java.Lang.Object> factory;
			lock (_ServicesLock) {
				if (!_Services.TryGetValue(name, out factory))
					return;
			}
			service = factory(this);
		}
	}
}
