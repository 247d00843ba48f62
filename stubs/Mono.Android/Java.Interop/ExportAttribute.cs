// Stand-in for Mono.Android's Java.Interop.ExportAttribute: names a method that Java code
// (a layout's android:onClick) calls by name.
using System;

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
	public partial class ExportAttribute : Attribute
	{
		public ExportAttribute()
		{
		}

		public ExportAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}
}
