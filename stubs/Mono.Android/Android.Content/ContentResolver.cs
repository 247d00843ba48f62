// Stand-in for Android's Android.Content.ContentResolver (Mono.Android): the handle a context
// gives for reading system settings.
namespace Android.Content
{
	public partial class ContentResolver : Java.Lang.Object
	{
		public ContentResolver(Context context)
		{
			Context = context;
		}

		internal Context Context { get; private set; }
	}

	public partial class Context
	{
		ContentResolver _ContentResolver;

		public virtual ContentResolver ContentResolver
		{
			get { return _ContentResolver ?? (_ContentResolver = new ContentResolver(this)); }
		}
	}
}
