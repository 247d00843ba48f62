// Stand-in for Mono.Android's Android.Runtime: the Java-object interface, JavaCast and
// the attributes the bindings carry.
using System;

namespace Android.Runtime
{
	public partial interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public static partial class Extensions
	{
		/// <summary>Without a JVM every Java object is its managed object, so the cast is a type check.</summary>
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			if (instance == null)
				return null;
			var result = instance as TResult;
			if (result == null)
				throw new InvalidCastException(instance.GetType().FullName + " is not " + typeof(TResult).FullName);
			return result;
		}
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public partial class GeneratedEnumAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public partial class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}
}
