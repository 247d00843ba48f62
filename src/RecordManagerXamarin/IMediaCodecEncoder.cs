using System;
using Android.Media;
using Java.Nio;

namespace SelreBex.RecordManagerXamarin
{
    /// <summary>
    /// Base class for encoders. A subclass configures _MediaCodec in SetupRecording and supplies
    /// the input data through FillByteBuffer.
    /// </summary>
    public abstract class IMediaCodecEncoder
    {
        static readonly string TAG = "IMediaCodecEncoder";

        protected MediaCodec _MediaCodec;
        protected volatile bool _IsRecording;
        protected volatile bool _EosSent;

        /// <summary>
        /// Gets the entire ByteBuffer
        /// </summary>
        /// <param name="byteBuffer">The buffer to fill.</param>
        /// <returns>Returns the number of bytes to encode</returns>
        protected abstract int FillByteBuffer(ByteBuffer byteBuffer);

        /// <summary>
        /// Setups the recording.
        /// </summary>
        /// <returns><c>true</c>, if encoding was setuped, <c>false</c> otherwise.</returns>
        public abstract bool SetupRecording();

        /// <summary>
        /// Starts the encoder recording.
        /// </summary>
        /// <param name="startTimestamp">Start timestamp.</param>
        /// <param name="muxer">Muxer.</param>
        public virtual void StartRecording(long startTimestamp, Muxer muxer)
        {
            // The codec has to be started before the muxer's drain thread begins dequeuing its
            // output.
            _MediaCodec.Start();

            muxer.AddCodec(_MediaCodec);

            // This is set last so that FillByteBuffer does not emit end of stream while the codec
            // is starting.
            _IsRecording = true;
        }

        /// <summary>
        /// Finishes the encoder recording.
        /// </summary>
        public virtual void FinishRecording()
        {
            _IsRecording = false;
        }

        /// <summary>
        /// Fills the next input buffer and queues it for encoding
        /// </summary>
        /// <param name="presentationTimeUs">Timestamp</param>
        public void Encode(long presentationTimeUs)
        {
            var inputBuffers = _MediaCodec.GetInputBuffers();

            // Because the dequeue waits without a timeout, each call queues exactly one buffer. A
            // call that throws is logged and queues none; it is not retried.
            while (true)
            {
                try
                {
                    int inputBufferIndex = _MediaCodec.DequeueInputBuffer(-1);
                    if (inputBufferIndex >= 0)
                    {
                        ByteBuffer inputBuffer = inputBuffers[inputBufferIndex];
                        inputBuffer.Clear();

                        int length = FillByteBuffer(inputBuffer);
                        // A length of zero or less is queued as an empty end-of-stream buffer, and
                        // after that no further input should be queued.
                        if (length <= 0)
                        {
                            _MediaCodec.QueueInputBuffer(inputBufferIndex, 0, 0, presentationTimeUs, MediaCodecBufferFlags.EndOfStream);
                        }
                        else
                        {
                            _MediaCodec.QueueInputBuffer(inputBufferIndex, 0, length, presentationTimeUs, MediaCodecBufferFlags.None);
                        }
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                    break;
                }
            }
        }

        protected long GetTimeStamp()
        {
            // Returns Unix time in microseconds, which is the unit MediaCodec expects for
            // presentation timestamps. The value has millisecond resolution, scaled by 1000.
            return (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds * 1000);
        }
    }
}
