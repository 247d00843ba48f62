// Stand-in for Mono.Android's Android.Resource: the framework's own resource ids.
namespace Android
{
	public sealed partial class Resource
	{
		public sealed partial class Attribute
		{
			public const int ProgressBarStyle = 16842871;
		}
	}
}
