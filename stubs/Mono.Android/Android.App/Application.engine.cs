// Stand-in for Android's Android.App.Application (Mono.Android): only Application.Context, which
// FacePaintManager's static constructor reads. Provisional: the base stand-in owns Application.
namespace Android.App
{
	public partial class Application
	{
		static Android.Content.Context _Context;

		public static Android.Content.Context Context
		{
			get { return _Context ?? (_Context = new Android.Content.Context()); }
		}
	}
}
