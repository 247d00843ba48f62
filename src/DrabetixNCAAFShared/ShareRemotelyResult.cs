/*
 * Three possible results of a remote sharing choice, including Always.
 */
namespace SelreBex.DrabetixNCAAFShared
{
	public enum ShareRemotelyResult
	{
		Yes,
		No,
		Always
	}
}
