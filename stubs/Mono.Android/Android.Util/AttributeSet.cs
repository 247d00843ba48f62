// Stand-in for Android's Android.Util.IAttributeSet (Mono.Android): the XML attributes of a view element in a
// layout file, handed to the view's (Context, IAttributeSet) constructor.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Util
{
	public partial interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
		string PositionDescription { get; }
	}

	/// <summary>The attributes of one layout element (stand-in helper).</summary>
	public sealed partial class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly List<XAttribute> attrs;
		readonly string where;

		public XmlAttributeSet(XElement element, string file)
		{
			attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
			where = file + ": <" + element.Name.LocalName + ">";
			Element = element;
		}

		public XElement Element { get; }
		public int AttributeCount { get { return attrs.Count; } }
		public string GetAttributeName(int index) { return attrs[index].Name.LocalName; }
		public string GetAttributeValue(int index) { return attrs[index].Value; }
		public string GetAttributeValue(string namespaceUri, string name)
		{
			var a = attrs.FirstOrDefault(x => x.Name.LocalName == name && (namespaceUri == null || x.Name.NamespaceName == namespaceUri));
			return a?.Value;
		}
		public string PositionDescription { get { return where; } }

		/// <summary>An android: attribute's raw value.</summary>
		public string Android(string name) { return GetAttributeValue(ResourceTable.AndroidNs, name); }

		/// <summary>An app-namespace (custom) attribute's raw value: any non-android namespace.</summary>
		public string Custom(string name)
		{
			var a = attrs.FirstOrDefault(x => x.Name.LocalName == name && x.Name.NamespaceName != ResourceTable.AndroidNs);
			return a?.Value;
		}
	}
}
