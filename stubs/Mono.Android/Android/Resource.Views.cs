// Stand-in for Android's framework resource ids (Android.Resource in Mono.Android).
namespace Android
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int Content = 0x01020002;
			public const int Empty = 0x01020004;
			public const int Home = 0x0102002c;
			public const int List = 0x0102000a;
		}

		public partial class Attribute
		{
			public const int StateSelected = 0x010100a1;
			public const int StatePressed = 0x010100a7;
			public const int StateActivated = 0x010102fe;
		}
	}
}
