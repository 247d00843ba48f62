// Stand-in for Android's Android.Text.TextUtils (Mono.Android).
namespace Android.Text
{
	public partial class TextUtils : Java.Lang.Object
	{
		/// <summary>True for null or "".</summary>
		public static bool IsEmpty(string str)
		{
			return string.IsNullOrEmpty(str);
		}
	}
}
