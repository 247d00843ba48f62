/*
 * Writes the output of several encoders into one MPEG-4 file. AddCodec starts a drain thread per
 * codec, and each thread registers its track when the codec reports its output format. The thread
 * that completes the set starts the muxer, and a barrier holds every track until all have
 * registered, so no sample is written before the start. When the last track reaches end of stream,
 * the muxer is stopped and the finish callback gets true; a drain failure hands it false instead.
 */
using System;
using Android.Media;
using Java.Nio;
using System.Threading;

namespace SelreBex.RecordManagerXamarin
{
    public class Muxer
    {
        static readonly string TAG = "Muxer";

        /// <summary>
        /// Starts with no participants; each AddCodec adds one.
        /// </summary>
        Barrier _Barrier = new Barrier(0);
        MediaMuxer _MediaMuxer;
        int _TotalNumTracks;
        int _NumTracksStarted = 0;
        volatile bool _Failed = false;
        Action<bool> _FinishCallback;
        private Thread _DrainThread;

        public Muxer(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }

            _MediaMuxer = new MediaMuxer(filename, MuxerOutputType.Mpeg4);
        }

        /// <summary>
        /// Interrupts only the most recently started drain thread, since each AddCodec overwrites
        /// the field.
        /// </summary>
        public void ForceStopMuxer()
        {
            if (_DrainThread != null)
            {
                _DrainThread.Interrupt();
            }
        }

        /// <summary>
        /// The muxer starts when the number of registered tracks equals the number added so far, so
        /// every codec must be added before any of them reports its output format.
        /// </summary>
        public void AddCodec(MediaCodec codec)
        {
            _TotalNumTracks++;
            _Barrier.AddParticipant();

            _DrainThread = new Thread(() =>
            {
                try
                {
                    Drain(codec);
                }
                catch (ThreadInterruptedException ex)
                {
                    // Stopped by ForceStopMuxer, whose caller reports the failure.
                    Serilog.Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                }
                catch (Exception ex)
                {
                    Serilog.Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                    // This track never reaches end of stream: it leaves the barrier so that the
                    // other tracks do not wait there for it, and the recording is reported failed.
                    _Barrier.RemoveParticipant();
                    _Failed = true;
                    ReportFailure();
                }
            });
            _DrainThread.Start();
        }

        public void SetFinishCallback(Action<bool> finishCallback)
        {
            _FinishCallback = finishCallback;
            if (_Failed)
            {
                ReportFailure();
            }
        }

        /// <summary>
        /// Hands the callback false once; a track that failed before the callback was set is
        /// reported when it is set.
        /// </summary>
        void ReportFailure()
        {
            // Taking the callback out atomically lets only one failure report reach it.
            Action<bool> finishCallback = Interlocked.Exchange(ref _FinishCallback, null);
            if (finishCallback != null)
            {
                finishCallback(false);
            }
        }

        void Drain(MediaCodec codec)
        {
            var outputBuffers = codec.GetOutputBuffers();
            MediaCodec.BufferInfo bufferInfo = new MediaCodec.BufferInfo();
            // Stays -1 until the format change registers the track.
            int trackIndex = -1;

            while (true)
            {
                // Waits without a timeout, so this thread stays here until the codec produces
                // output or the thread is interrupted.
                int outIndex = codec.DequeueOutputBuffer(bufferInfo, -1);
                if (outIndex >= 0)
                {
                    // Codec-config buffers are released without being written to the file.
                    if ((bufferInfo.Flags & MediaCodecBufferFlags.CodecConfig) == 0)
                    {
                        ByteBuffer buffer = outputBuffers[outIndex];

                        // Fix MediaMuxer: Muxer: Got unexpected input buffer with negative timestamp: -9223372036854775808.
                        if (bufferInfo.PresentationTimeUs < 0) {
                            bufferInfo.PresentationTimeUs = 0;
                        }

                        Serilog.Log.ForContext("TAG", TAG).Verbose("{0}:{1}", codec.Name, bufferInfo.PresentationTimeUs);
                        _MediaMuxer.WriteSampleData(trackIndex, buffer, bufferInfo);
                        codec.ReleaseOutputBuffer(outIndex, false);

                        if ((bufferInfo.Flags & MediaCodecBufferFlags.EndOfStream) != 0)
                        {
                            codec.Stop();
                            codec.Release();
                            codec.Dispose();

                            // Each finished track decrements the started count, and the one that
                            // brings it to 0 closes the file.
                            if (Interlocked.Decrement(ref _NumTracksStarted) == 0)
                            {
                                Serilog.Log.ForContext("TAG", TAG).Information("Stopping muxer");
                                _MediaMuxer.Stop();
                                _MediaMuxer.Release();
                                _MediaMuxer.Dispose();

                                if (_FinishCallback != null)
                                {
                                    _FinishCallback(true);
                                }
                            }

                            break;
                        }
                    }
                    else
                    {
                        codec.ReleaseOutputBuffer(outIndex, false);
                    }
                }
                else if (outIndex == (int)MediaCodecInfoState.TryAgainLater)
                {
                    Serilog.Log.ForContext("TAG", TAG).Information("{0}: try again later", codec.Name);
                }
                else if (outIndex == (int)MediaCodecInfoState.OutputBuffersChanged)
                {
                    // The array is fetched again when the codec replaces its output buffers.
                    outputBuffers = codec.GetOutputBuffers();
                }
                else if (outIndex == (int)MediaCodecInfoState.OutputFormatChanged)
                {
                    MediaFormat format = codec.OutputFormat;
                    trackIndex = _MediaMuxer.AddTrack(format);
                    // With two tracks, the first format raises the count to 1 and its thread waits
                    // at the barrier. The second raises it to 2, starts the muxer and releases
                    // both threads.
                    if (Interlocked.Increment(ref _NumTracksStarted) == _TotalNumTracks)
                    {
                        _MediaMuxer.Start();
                    }

                    _Barrier.SignalAndWait();
                }
            }
        }
    }
}
