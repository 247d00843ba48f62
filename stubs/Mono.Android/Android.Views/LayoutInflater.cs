// Stand-in for Android's Android.Views.LayoutInflater (Mono.Android): builds a view tree from one of the app's
// layout files. Framework widgets are found by tag name in Android.Widget/Android.Views/Android.Webkit, other
// views by full class name (case-insensitive, as Xamarin's lower-cased namespaces allow) in the loaded
// assemblies; each is made with its (Context, IAttributeSet) constructor and gets its layout params from its
// parent; <include layout="@layout/x"/> and <merge> are honoured; OnFinishInflate runs after the children.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		static readonly ConcurrentDictionary<string, Type> typeCache = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		protected LayoutInflater(Context context) { this.context = context; }

		public Context Context { get { return context; } }

		/// <summary>
		/// A new inflater is made on every call here; Android returns the context's shared inflater
		/// service.
		/// </summary>
		public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

		public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var file = ResourceTable.FindFile("layout", ResourceTable.GetName(resource));
			if (file == null) throw new Resources.NotFoundException("Layout resource ID #0x" + resource.ToString("x") + " (" + ResourceTable.GetName(resource) + ") has no layout file");
			var doc = XDocument.Load(file);
			var el = doc.Root;
			if (el.Name.LocalName == "merge")
			{
				// This throws InvalidOperationException here; Android throws InflateException with
				// the same message.
				if (root == null || !attachToRoot) throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(el, root, file);
				return root;
			}
			var attrs = new XmlAttributeSet(el, file);
			var view = CreateView(el, attrs, file);
			ViewGroup.LayoutParams lp = null;
			if (root != null)
			{
				lp = root.GenerateLayoutParams(attrs);
				if (!attachToRoot) view.LayoutParameters = lp;
			}
			if (view is ViewGroup vg) InflateChildren(el, vg, file);
			view.OnFinishInflate();
			if (root != null && attachToRoot)
			{
				root.AddView(view, lp);
				return root;
			}
			return view;
		}

		void InflateChildren(XElement parentEl, ViewGroup parent, string file)
		{
			foreach (var el in parentEl.Elements())
			{
				var tag = el.Name.LocalName;
				// These children are dropped here; Android requests focus on, or sets a keyed tag
				// on, the parent view.
				if (tag == "requestFocus" || tag == "tag") continue;
				if (tag == "include")
				{
					InflateInclude(el, parent, file);
					continue;
				}
				var attrs = new XmlAttributeSet(el, file);
				var view = CreateView(el, attrs, file);
				var lp = parent.GenerateLayoutParams(attrs);
				if (view is ViewGroup vg) InflateChildren(el, vg, file);
				view.OnFinishInflate();
				parent.AddView(view, lp);
			}
		}

		void InflateInclude(XElement el, ViewGroup parent, string file)
		{
			var layout = (string)el.Attribute("layout");
			var id = ResourceTable.ParseReference(layout);
			var incFile = ResourceTable.FindFile("layout", ResourceTable.GetName(id));
			if (incFile == null) throw new Resources.NotFoundException("You must specify a valid layout reference in <include>: " + layout);
			var incRoot = XDocument.Load(incFile).Root;
			if (incRoot.Name.LocalName == "merge") { InflateChildren(incRoot, parent, incFile); return; }
			var attrs = new XmlAttributeSet(incRoot, incFile);
			var view = CreateView(incRoot, attrs, incFile);
			var includeAttrs = new XmlAttributeSet(el, file);
			ViewGroup.LayoutParams lp = includeAttrs.Android("layout_width") != null ? parent.GenerateLayoutParams(includeAttrs) : parent.GenerateLayoutParams(attrs);
			if (view is ViewGroup vg) InflateChildren(incRoot, vg, incFile);
			var ownId = includeAttrs.Android("id");
			if (ownId != null) view.Id = ResourceTable.ParseReference(ownId);
			var vis = includeAttrs.Android("visibility");
			// An android:visibility of visible on the include is not applied here, so a root
			// marked gone in its own file stays gone; Android applies all three values.
			if (vis == "gone") view.Visibility = ViewStates.Gone; else if (vis == "invisible") view.Visibility = ViewStates.Invisible;
			view.OnFinishInflate();
			parent.AddView(view, lp);
		}

		View CreateView(XElement el, XmlAttributeSet attrs, string file)
		{
			var name = el.Name.LocalName;
			if (name == "view") name = (string)el.Attribute("class");
			var type = FindViewType(name);
			if (type == null) throw new InflateException(attrs.PositionDescription + ": Error inflating class " + name);
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			if (ctor == null) throw new InflateException(attrs.PositionDescription + ": " + type.FullName + " has no (Context, IAttributeSet) constructor");
			try
			{
				return (View)ctor.Invoke(new object[] { context, attrs });
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				throw new InflateException(attrs.PositionDescription + ": Error inflating class " + name, e.InnerException);
			}
		}

		/// <summary>The loaded assemblies and everything the app references (loaded here if needed), as the
		/// view classes of a layout may live in a library nothing has touched yet.</summary>
		static List<Assembly> Candidates()
		{
			var seen = new Dictionary<string, Assembly>();
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)) seen[a.GetName().Name] = a;
			var queue = new Queue<Assembly>();
			var app = Android.StandIn.DeviceState.AppAssembly ?? Assembly.GetEntryAssembly();
			if (app != null) queue.Enqueue(app);
			while (queue.Count > 0)
			{
				foreach (var r in queue.Dequeue().GetReferencedAssemblies())
				{
					if (seen.ContainsKey(r.Name) || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib") continue;
					try { var a = Assembly.Load(r); seen[r.Name] = a; queue.Enqueue(a); }
					catch { seen[r.Name] = null; }
				}
			}
			return seen.Values.Where(a => a != null).ToList();
		}

		/// <summary>Last resort: the assemblies in the app's folder that are not loaded yet.</summary>
		static IEnumerable<Assembly> FolderAssemblies()
		{
			var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
			var dirs = new[] { Android.StandIn.DeviceState.AppDirectory, AppContext.BaseDirectory }.Where(d => d != null && System.IO.Directory.Exists(d)).Distinct();
			foreach (var dir in dirs)
			{
				foreach (var file in System.IO.Directory.GetFiles(dir, "*.dll"))
				{
					var name = System.IO.Path.GetFileNameWithoutExtension(file);
					if (loaded.Contains(name) || name.StartsWith("System.") || name.StartsWith("Microsoft.")) continue;
					Assembly a = null;
					try { a = System.Runtime.Loader.AssemblyLoadContext.Default.LoadFromAssemblyPath(file); } catch { }
					loaded.Add(name);
					if (a != null) yield return a;
				}
			}
		}

		static readonly string[] frameworkPrefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

		public static Type FindViewType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (typeCache.TryGetValue(name, out var cached)) return cached;
			var found = Search(name);
			if (found != null) typeCache[name] = found;
			return found;
		}

		static Type Search(string n)
		{
			{
				var asms = Candidates();
				if (!n.Contains("."))
				{
					foreach (var prefix in frameworkPrefixes)
					{
						var t = typeof(View).Assembly.GetType(prefix + n);
						if (t != null) return t;
					}
					return null;
				}
				foreach (var a in asms)
				{
					var t = a.GetType(n, false, true);
					if (t != null && typeof(View).IsAssignableFrom(t)) return t;
				}
				// Nested classes are written Outer$Inner in layouts.
				foreach (var a in asms)
				{
					var t = a.GetType(n.Replace('$', '+'), false, true);
					if (t != null && typeof(View).IsAssignableFrom(t)) return t;
				}
				foreach (var a in FolderAssemblies())
				{
					var t = a.GetType(n.Replace('$', '+'), false, true);
					if (t != null && typeof(View).IsAssignableFrom(t)) return t;
				}
				return null;
			}
		}
	}

	public partial class InflateException : Exception
	{
		public InflateException(string message) : base(message) { }
		/// <summary>
		/// Here the inner message is appended to the message; Java's InflateException keeps the
		/// given message as it is.
		/// </summary>
		public InflateException(string message, Exception inner) : base(message + ": " + inner.Message, inner) { }
	}
}
