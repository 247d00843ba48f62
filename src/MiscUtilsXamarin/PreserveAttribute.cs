using Java.Interop;

namespace SelreBex.MiscUtilsXamarin
{
	//https://developer.xamarin.com/guides/android/advanced_topics/linking/#Preserving_Constructors_in_Linkable_Assemblies
	public class PreserveAttribute : global::System.Attribute {
		//
		// Summary:
		//     If true, preserve all members on the type.
		public bool AllMembers;
		//
		// Summary:
		//     If true, the current preserve only applies when compiling Debug
		//     builds. Use this when non-DEBUG code depends on the construct.
		public bool Conditional;
	}
}
