// Stand-in for AndroidHUD's AndHUD (the AndHUD package): the progress/status overlay. What is shown (status text,
// progress, a toast or an image) is recorded for the device, which prints it; a timeout dismisses it, and the
// back button runs the cancel callback where one was given.
using System;
using Android.Content;
using Android.StandIn;

namespace AndroidHUD
{
	public enum MaskType
	{
		None = 1,
		Clear = 2,
		Black = 3,
	}

	public partial class AndHUD
	{
		static readonly AndHUD shared = new AndHUD();
		public static AndHUD Shared { get { return shared; } }

		int generation;

		public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
		{
			Set(new HudRecord { Kind = "progress", Status = status, Progress = progress, ClickCallback = clickCallback, CancelCallback = cancelCallback }, timeout);
		}

		public void ShowToast(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, bool centered = true, Action clickCallback = null, Action cancelCallback = null)
		{
			Set(new HudRecord { Kind = "toast", Status = status, ClickCallback = clickCallback, CancelCallback = cancelCallback }, timeout ?? TimeSpan.FromSeconds(3));
		}

		public void ShowImage(Context context, int drawableResourceId, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
		{
			var image = Android.Content.Res.ResourceTable.GetName(drawableResourceId);
			Set(new HudRecord { Kind = "image " + image, Status = status, ClickCallback = clickCallback, CancelCallback = cancelCallback }, timeout);
		}

		void Set(HudRecord record, TimeSpan? timeout)
		{
			int gen;
			lock (DeviceState.Lock)
			{
				gen = ++generation;
				record.Until = timeout.HasValue ? DateTime.UtcNow + timeout.Value : (DateTime?)null;
				DeviceState.Hud = record;
			}
			if (timeout.HasValue)
				DeviceState.PostDelayed(() => { lock (DeviceState.Lock) if (generation == gen) DeviceState.Hud = null; }, (long)timeout.Value.TotalMilliseconds);
		}

		public void Dismiss(Context context = null)
		{
			lock (DeviceState.Lock)
			{
				generation++;
				DeviceState.Hud = null;
			}
		}
	}
}
