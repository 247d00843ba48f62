// Stand-in for ApxLabs.FastAndroidCamera: a Java byte[] used in place (FastJavaByteArray) and the
// Camera extensions that queue such arrays and take preview frames as a pointer to their bytes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Android.Hardware;

namespace ApxLabs.FastAndroidCamera
{
	/// <summary>Receives each preview frame as the address of the buffer's bytes.</summary>
	public partial interface INonMarshalingPreviewCallback
	{
		void OnPreviewFrame(IntPtr data, Camera camera);
	}

	/// <summary>
	/// A Java byte array whose bytes are used where they lie. The array outlives its wrappers: the
	/// camera holds it while it is queued, and any wrapper or the camera's delivery keeps it alive.
	/// Handle is the address of the first byte, which identifies the array.
	/// </summary>
	public unsafe partial class FastJavaByteArray : IDisposable
	{
		static readonly object _Lock = new object();
		static readonly Dictionary<IntPtr, WeakReference<byte[]>> _Arrays = new Dictionary<IntPtr, WeakReference<byte[]>>();

		byte[] _Array;

		/// <summary>Allocates a new array of the length.</summary>
		public FastJavaByteArray(int length)
		{
			_Array = GC.AllocateArray<byte>(length, pinned: true);
			lock (_Lock) {
				_Arrays[AddressOf(_Array)] = new WeakReference<byte[]>(_Array);
			}
		}

		/// <summary>Wraps the array a handle names, as a preview callback hands it over.</summary>
		public FastJavaByteArray(IntPtr handle, bool readOnly)
		{
			_Array = Find(handle);
			if (_Array == null)
				throw new ArgumentException("No Java byte array at handle " + handle, "handle");
		}

		public IntPtr Handle
		{
			get { return _Array == null ? IntPtr.Zero : AddressOf(_Array); }
		}

		public byte* Raw
		{
			get { return (byte*)Handle; }
		}

		/// <summary>The Java array itself, for the Camera calls that queue it.</summary>
		internal byte[] JavaArray
		{
			get { return _Array; }
		}

		/// <summary>Drops the wrapper only; the array stays with whoever holds it.</summary>
		public void Dispose()
		{
			_Array = null;
		}

		internal static IntPtr AddressOf(byte[] array)
		{
			return Marshal.UnsafeAddrOfPinnedArrayElement(array, 0);
		}

		static byte[] Find(IntPtr handle)
		{
			lock (_Lock) {
				WeakReference<byte[]> entry;
				byte[] array;
				if (_Arrays.TryGetValue(handle, out entry)) {
					if (entry.TryGetTarget(out array))
						return array;
					_Arrays.Remove(handle);
				}
				return null;
			}
		}
	}

	public static partial class CameraExtensions
	{
		/// <summary>Queues the array for the camera to fill with a preview frame.</summary>
		public static void AddCallbackBuffer(this Camera camera, FastJavaByteArray buffer)
		{
			camera.AddCallbackBuffer(buffer.JavaArray);
		}

		/// <summary>Frames arrive in the queued arrays; the callback gets each array's address.</summary>
		public static void SetNonMarshalingPreviewCallback(this Camera camera, INonMarshalingPreviewCallback callback)
		{
			camera.SetPreviewCallbackWithBuffer(callback == null ? null : new PreviewCallback(callback));
		}

		sealed class PreviewCallback : Java.Lang.Object, Camera.IPreviewCallback
		{
			readonly INonMarshalingPreviewCallback _Callback;

			public PreviewCallback(INonMarshalingPreviewCallback callback)
			{
				_Callback = callback;
			}

			public void OnPreviewFrame(byte[] data, Camera camera)
			{
				_Callback.OnPreviewFrame(data == null ? IntPtr.Zero : FastJavaByteArray.AddressOf(data), camera);
			}
		}
	}
}
