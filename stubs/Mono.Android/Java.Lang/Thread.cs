// Stand-in for Android's Java.Lang.Thread and the runtime exceptions the stand-in throws.
using System;

namespace Java.Lang
{
	public partial class Thread : Object
	{
		readonly System.Threading.Thread _Thread;

		public Thread(Action runnable)
		{
			_Thread = new System.Threading.Thread(() => runnable());
			// A background thread does not keep the process alive, while a Java thread is a daemon
			// only if its creator is.
			_Thread.IsBackground = true;
		}

		Thread(System.Threading.Thread thread)
		{
			_Thread = thread;
		}

		public static Thread CurrentThread()
		{
			// Each call gives a new wrapper, while Java returns the same Thread object for the
			// same thread.
			return new Thread(System.Threading.Thread.CurrentThread);
		}

		public void Start()
		{
			_Thread.Start();
		}

		public void Join()
		{
			_Thread.Join();
		}

		public string Name
		{
			get { return _Thread.Name; }
			set { _Thread.Name = value; }
		}

		/// <summary>Java priorities 1 (min) to 10 (max), 5 normal.</summary>
		public int Priority
		{
			// Reading back gives the nearest mapped level, so 2 reads as 1 and 6 as 7, unlike
			// Java, which returns the value set.
			get {
				switch (_Thread.Priority) {
				case System.Threading.ThreadPriority.Lowest: return 1;
				case System.Threading.ThreadPriority.BelowNormal: return 3;
				case System.Threading.ThreadPriority.AboveNormal: return 7;
				case System.Threading.ThreadPriority.Highest: return 10;
				default: return 5;
				}
			}
			set {
				if (value < 1 || value > 10)
					throw new IllegalArgumentException("priority " + value);
				_Thread.Priority = value <= 2 ? System.Threading.ThreadPriority.Lowest
					: value <= 4 ? System.Threading.ThreadPriority.BelowNormal
					: value == 5 ? System.Threading.ThreadPriority.Normal
					: value <= 8 ? System.Threading.ThreadPriority.AboveNormal
					: System.Threading.ThreadPriority.Highest;
			}
		}
	}

	public partial class Throwable : System.Exception
	{
		public Throwable()
		{
		}

		public Throwable(string message)
			: base(message)
		{
		}

		public void PrintStackTrace()
		{
			Console.Error.WriteLine(ToString());
		}
	}

	public partial class Exception : Throwable
	{
		public Exception()
		{
		}

		public Exception(string message)
			: base(message)
		{
		}
	}

	public partial class RuntimeException : Exception
	{
		public RuntimeException(string message)
			: base(message)
		{
		}
	}

	public partial class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message)
			: base(message)
		{
		}
	}

	public partial class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message)
			: base(message)
		{
		}
	}
}

namespace Java.Lang
{
	public partial class UnsupportedOperationException : RuntimeException
	{
		public UnsupportedOperationException(string message)
			: base(message)
		{
		}
	}
}
