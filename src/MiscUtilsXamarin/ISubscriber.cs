namespace SelreBex.MiscUtilsXamarin
{
	/// <summary>
	/// Told by PropertyTree, on the UI thread, when a value it subscribed to is set.
	/// </summary>
	public interface ISubscriber
	{
		void onValueChanged(string path, object value);
	}
}
