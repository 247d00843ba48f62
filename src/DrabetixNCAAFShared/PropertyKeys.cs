/*
 * Declares an empty public class that has no members.
 */
namespace SelreBex.DrabetixNCAAFShared
{
    public class PropertyKeys { }
}
