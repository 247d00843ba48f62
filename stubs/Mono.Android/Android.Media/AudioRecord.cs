// Stand-in for Android's Android.Media.AudioRecord (Mono.Android): the phone's microphone. It has
// nothing to hear here, so it records silence: 16-bit PCM at the requested rate and channel count,
// handed out no faster than it would be recorded (a read waits for its time).
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Java.Nio;

namespace Android.Media
{
	public partial class AudioRecord : Java.Lang.Object
	{
		const int ErrorInvalidOperation = -3;
		const int ErrorBadValue = -2;

		readonly object _Lock = new object();
		readonly int _BytesPerSecond;
		readonly int _FrameBytes;
		Stopwatch _Clock;
		long _BytesRead;

		/// <summary>Uninitialized when the rate, channels, encoding or buffer size are not ones a phone takes.</summary>
		public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
		{
			int minimum = GetMinBufferSize(sampleRateInHz, channelConfig, audioFormat);
			if (minimum > 0 && bufferSizeInBytes >= minimum) {
				_FrameBytes = Channels(channelConfig) * BytesPerSample(audioFormat);
				_BytesPerSecond = sampleRateInHz * _FrameBytes;
				State = State.Initialized;
			} else {
				State = State.Uninitialized;
			}
			RecordingState = RecordState.Stopped;
		}

		public State State { get; private set; }

		public RecordState RecordingState { get; private set; }

		/// <summary>The smallest buffer for the settings (40 ms of sound), or ErrorBadValue.</summary>
		public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
		{
			int channels = Channels(channelConfig), bytes = BytesPerSample(audioFormat);
			if (sampleRateInHz < 4000 || sampleRateInHz > 192000 || channels == 0 || bytes == 0)
				return ErrorBadValue;
			return (sampleRateInHz * 40 / 1000) * channels * bytes;
		}

		static int Channels(ChannelIn config)
		{
			return config == ChannelIn.Mono ? 1 : 0;
		}

		static int BytesPerSample(Encoding encoding)
		{
			return encoding == Encoding.Pcm16bit ? 2 : 0;
		}

		public void StartRecording()
		{
			lock (_Lock) {
				if (State != State.Initialized)
					throw new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord.");
				_Clock = Stopwatch.StartNew();
				_BytesRead = 0;
				RecordingState = RecordState.Recording;
			}
		}

		public void Stop()
		{
			lock (_Lock) {
				if (State != State.Initialized)
					throw new Java.Lang.IllegalStateException("stop() called on an uninitialized AudioRecord.");
				RecordingState = RecordState.Stopped;
			}
		}

		public void Release()
		{
			lock (_Lock) {
				RecordingState = RecordState.Stopped;
				State = State.Uninitialized;
			}
		}

		/// <summary>Reads up to sizeInBytes of sound into the array; the count read, or a negative error.</summary>
		public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			if (audioData == null || offsetInBytes < 0 || sizeInBytes < 0 || offsetInBytes + sizeInBytes > audioData.Length)
				return ErrorBadValue;
			int count = Record(sizeInBytes);
			if (count > 0)
				Array.Clear(audioData, offsetInBytes, count);
			return count;
		}

		/// <summary>Reads into a direct buffer from its start (its position stays); the count read, or a negative error.</summary>
		public int Read(ByteBuffer audioBuffer, int sizeInBytes)
		{
			if (audioBuffer == null || !audioBuffer.IsDirect || sizeInBytes < 0)
				return ErrorBadValue;
			int count = Record(Math.Min(sizeInBytes, audioBuffer.Capacity()));
			if (count > 0) {
				unsafe {
					new Span<byte>((void*)audioBuffer.GetDirectBufferAddress(), count).Clear();
				}
			}
			return count;
		}

		/// <summary>Waits until that much sound has been recorded since the start; whole frames only.</summary>
		int Record(int sizeInBytes)
		{
			long due;
			int count;
			lock (_Lock) {
				if (State != State.Initialized || RecordingState != RecordState.Recording)
					return ErrorInvalidOperation;
				count = sizeInBytes - sizeInBytes % _FrameBytes;
				_BytesRead += count;
				due = _BytesRead * 1000 / _BytesPerSecond;
			}
			long wait = due - _Clock.ElapsedMilliseconds;
			if (wait > 0)
				Thread.Sleep((int)wait);
			return count;
		}
	}
}
