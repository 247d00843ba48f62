// Stand-in for Android's Android.Content.Res.TypedArray (Mono.Android): the values of one styleable's attributes
// as written on a layout element, resolved through the app's resources.
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
	public partial class TypedArray : Java.Lang.Object
	{
		readonly string[] raw;

		internal TypedArray(IAttributeSet attrs, int[] styleable)
		{
			raw = new string[styleable?.Length ?? 0];
			var set = attrs as XmlAttributeSet;
			for (int i = 0; i < raw.Length; i++)
			{
				var name = ResourceTable.GetName(styleable[i]);
				if (name == null || attrs == null) continue;
				raw[i] = set != null ? set.Custom(name) : attrs.GetAttributeValue(null, name);
			}
		}

		public int Length() { return raw.Length; }
		public bool HasValue(int index) { return index >= 0 && index < raw.Length && raw[index] != null; }
		public string GetString(int index) { return HasValue(index) ? ResourceTable.Resolve(raw[index]) : null; }
		public Color GetColor(int index, int defValue)
		{
			var c = HasValue(index) ? ResourceTable.ParseColor(raw[index]) : null;
			return new Color(c ?? defValue);
		}
		public float GetDimension(int index, float defValue) { return HasValue(index) ? ResourceTable.ParseDimension(raw[index], defValue) : defValue; }
		public bool GetBoolean(int index, bool defValue) { return HasValue(index) ? ResourceTable.Resolve(raw[index]) == "true" : defValue; }
		/// <summary>
		/// Recycle does nothing in this stub, so reading the array or recycling it again afterwards
		/// still works; Android's TypedArray throws once it has been recycled.
		/// </summary>
		public void Recycle() { }
	}
}
