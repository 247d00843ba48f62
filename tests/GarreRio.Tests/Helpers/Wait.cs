using System;
using System.Threading;

namespace GarreRio.Tests
{
	static class Wait
	{
		/// <summary>Polls done until it holds; throws, with the text failure gives, when it does not within seconds.</summary>
		public static void Until(Func<bool> done, int seconds, Func<string> failure)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (!done()) {
				if (DateTime.UtcNow > until)
					throw new TimeoutException(failure());
				Thread.Sleep(20);
			}
		}
	}
}
