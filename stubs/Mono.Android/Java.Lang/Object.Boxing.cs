// Stand-in for Android's Java.Lang.Object (Mono.Android): the boxing operators Xamarin adds
// (int and string to and from Java objects), and the Java.Lang boxes they use.
namespace Java.Lang
{
	public partial class Object : Android.Runtime.IJavaObject
	{
		public static implicit operator Object(int value)
		{
			return new Integer(value);
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new String(value);
		}

		public static explicit operator int(Object value)
		{
			var boxed = value as Integer;
			if (boxed == null)
				throw new System.InvalidCastException("Java.Lang.Object is not a java.lang.Integer");
			return boxed.IntValue();
		}

		public static explicit operator string(Object value)
		{
			return value == null ? null : value.ToString();
		}
	}

	/// <summary>Stand-in for java.lang.Integer.</summary>
	public sealed partial class Integer : Object
	{
		readonly int _Value;

		public Integer(int value)
		{
			_Value = value;
		}

		public int IntValue()
		{
			return _Value;
		}

		public override string ToString()
		{
			return _Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			var other = obj as Integer;
			return other != null && other._Value == _Value;
		}

		public override int GetHashCode()
		{
			return _Value;
		}
	}

	/// <summary>Stand-in for java.lang.String.</summary>
	public sealed partial class String : Object
	{
		readonly string _Value;

		public String(string value)
		{
			_Value = value ?? string.Empty;
		}

		public override string ToString()
		{
			return _Value;
		}

		public override bool Equals(object obj)
		{
			var other = obj as String;
			return other != null && other._Value == _Value;
		}

		public override int GetHashCode()
		{
			// The .NET string hash is used here, so the values differ from
			// java.lang.String.hashCode.
			return _Value.GetHashCode();
		}
	}

	/// <summary>Stand-in for java.lang.Runnable as Xamarin wraps it.</summary>
	public partial interface IRunnable : Android.Runtime.IJavaObject
	{
		void Run();
	}

	/// <summary>Stand-in for Xamarin's Java.Lang.Runnable(Action).</summary>
	public partial class Runnable : Object, IRunnable
	{
		readonly System.Action _Handler;

		public Runnable(System.Action handler)
		{
			_Handler = handler;
		}

		public virtual void Run()
		{
			if (_Handler != null)
				_Handler();
		}
	}
}
