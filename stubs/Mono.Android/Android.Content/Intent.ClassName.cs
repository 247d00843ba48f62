// Stand-in for Android's Android.Content.Intent (Mono.Android), naming a component by its Java
// class name (setClassName), as a library does for a class of the app it cannot name in code.
namespace Android.Content
{
	public partial class Intent
	{
		/// <summary>The Java class name set by SetClassName, or null.</summary>
		public string ClassName { get; private set; }

		public Intent SetClassName(Context packageContext, string className)
		{
			ClassName = className;
			Package = packageContext == null ? null : packageContext.PackageName;
			return this;
		}

		public Intent SetClassName(string packageName, string className)
		{
			ClassName = className;
			Package = packageName;
			return this;
		}
	}
}
