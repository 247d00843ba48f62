// Stand-in for Android's Java.Util.Date (java.util.Date): a moment in time, now when made without arguments.
namespace Java.Util
{
	public partial class Date : Java.Lang.Object
	{
		public Date()
		{
			Time = System.DateTimeOffset.Now;
		}

		internal System.DateTimeOffset Time { get; private set; }
	}
}
