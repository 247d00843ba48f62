// Stand-in for Android's Java.Nio.Buffer and ByteBuffer (Mono.Android): a run of bytes with a
// position and a limit. Every buffer's bytes lie in unmanaged memory, so a direct buffer's address
// (GetDirectBufferAddress) is where native code reads and writes them.
using System;
using System.Runtime.InteropServices;

namespace Java.Nio
{
	public abstract partial class Buffer : Java.Lang.Object
	{
		int _Position;
		int _Limit;

		protected Buffer(int capacity)
		{
			CapacityValue = capacity;
			_Limit = capacity;
		}

		internal int CapacityValue { get; private set; }

		public int Capacity()
		{
			return CapacityValue;
		}

		public int Position()
		{
			return _Position;
		}

		public Buffer Position(int newPosition)
		{
			if (newPosition < 0 || newPosition > _Limit)
				throw new Java.Lang.IllegalArgumentException("newPosition > limit: (" + newPosition + " > " + _Limit + ")");
			_Position = newPosition;
			return this;
		}

		public int Limit()
		{
			return _Limit;
		}

		public Buffer Limit(int newLimit)
		{
			if (newLimit < 0 || newLimit > CapacityValue)
				throw new Java.Lang.IllegalArgumentException("newLimit > capacity: (" + newLimit + " > " + CapacityValue + ")");
			_Limit = newLimit;
			if (_Position > newLimit)
				_Position = newLimit;
			return this;
		}

		public int Remaining()
		{
			return _Limit - _Position;
		}

		public Buffer Clear()
		{
			_Position = 0;
			_Limit = CapacityValue;
			return this;
		}

		public Buffer Flip()
		{
			_Limit = _Position;
			_Position = 0;
			return this;
		}

		public Buffer Rewind()
		{
			_Position = 0;
			return this;
		}

		public abstract bool IsDirect { get; }

		/// <summary>The address of a direct buffer's bytes; zero for a heap buffer, as JNI answers.</summary>
		public abstract IntPtr GetDirectBufferAddress();
	}

	public partial class BufferOverflowException : Java.Lang.RuntimeException
	{
		public BufferOverflowException()
			: base("java.nio.BufferOverflowException")
		{
		}
	}

	public partial class BufferUnderflowException : Java.Lang.RuntimeException
	{
		public BufferUnderflowException()
			: base("java.nio.BufferUnderflowException")
		{
		}
	}

	public partial class ByteBuffer : Buffer
	{
		IntPtr _Memory;
		readonly bool _Direct;

		ByteBuffer(int capacity, bool direct)
			: base(capacity)
		{
			if (capacity < 0)
				throw new Java.Lang.IllegalArgumentException("capacity < 0: (" + capacity + " < 0)");
			_Direct = direct;
			_Memory = Marshal.AllocHGlobal(Math.Max(1, capacity));
			unsafe {
				new Span<byte>((void*)_Memory, capacity).Clear();
			}
		}

		~ByteBuffer()
		{
			Dispose(false);
		}

		public static ByteBuffer Allocate(int capacity)
		{
			return new ByteBuffer(capacity, false);
		}

		public static ByteBuffer AllocateDirect(int capacity)
		{
			return new ByteBuffer(capacity, true);
		}

		public override bool IsDirect
		{
			get { return _Direct; }
		}

		public override IntPtr GetDirectBufferAddress()
		{
			return _Direct ? _Memory : IntPtr.Zero;
		}

		/// <summary>The bytes' memory, for the stand-ins that fill or read buffers (codecs, muxer, audio).</summary>
		internal IntPtr Memory
		{
			get { return _Memory; }
		}

		/// <summary>Copies the source's remaining bytes in at the position; both positions move on.</summary>
		public ByteBuffer Put(ByteBuffer src)
		{
			if (src == this)
				throw new Java.Lang.IllegalArgumentException("The source buffer is this buffer");
			int count = src.Remaining();
			if (count > Remaining())
				throw new BufferOverflowException();
			unsafe {
				System.Buffer.MemoryCopy((byte*)src._Memory + src.Position(), (byte*)_Memory + Position(), Remaining(), count);
			}
			src.Position(src.Position() + count);
			Position(Position() + count);
			return this;
		}

		public ByteBuffer Put(byte[] src)
		{
			return Put(src, 0, src.Length);
		}

		public ByteBuffer Put(byte[] src, int offset, int length)
		{
			if (length > Remaining())
				throw new BufferOverflowException();
			Marshal.Copy(src, offset, _Memory + Position(), length);
			Position(Position() + length);
			return this;
		}

		/// <summary>Copies bytes from the position into dst; the position moves on.</summary>
		public ByteBuffer Get(byte[] dst)
		{
			return Get(dst, 0, dst.Length);
		}

		public ByteBuffer Get(byte[] dst, int offset, int length)
		{
			if (length > Remaining())
				throw new BufferUnderflowException();
			Marshal.Copy(_Memory + Position(), dst, offset, length);
			Position(Position() + length);
			return this;
		}

		protected override void Dispose(bool disposing)
		{
			if (_Memory != IntPtr.Zero) {
				Marshal.FreeHGlobal(_Memory);
				_Memory = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}
	}
}
