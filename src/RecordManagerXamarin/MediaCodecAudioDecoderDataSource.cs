/*
 * Decodes the first audio track of a file or asset into raw samples and hands them, one decoded
 * buffer at a time, to a reader such as the audio encoder. SetupMediaDataSource opens the
 * extractor and configures a decoder. Start launches a thread that feeds compressed samples in and
 * pulls decoded buffers out, and Read copies each buffer out on the caller's thread. The two
 * threads pass each buffer through a pair of auto-reset events and the shared output index, so
 * only one decoded buffer is outstanding at a time. Finish stops the loop and unblocks the decoder
 * thread.
 */
using System;
using System.Threading;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Java.Nio;

namespace SelreBex.RecordManagerXamarin
{
    public class MediaCodecAudioDecoderDataSource : IMediaDataSource
    {
        readonly string TAG = "MediaCodecAudioDecoderDataSource";
        /// <summary>
        /// Dequeue timeout in microseconds: 1000 µs, so each dequeue waits at most 1 ms.
        /// </summary>
        readonly int TIMEOUT_US = 1000;

        protected MediaCodec _MediaCodec;
        protected MediaExtractor _MediaExtractor;
        protected MediaFormat _MediaFormat;
        protected string _MimeType;

        protected AssetFileDescriptor _AssetFileDescriptor;
        protected string _Filename;

        protected bool _Realtime;

        protected bool _IsDecoding;
        protected int _AudioSampleRate = -1;
        protected int _AudioChannels = -1;
        /// <summary>
        /// Written by the decoder thread and read by Read on another thread. It holds the index of
        /// the output buffer being handed over, or -1 once decoding has ended.
        /// </summary>
        protected volatile int _OutIndex;

        /// <summary>
        /// The decoder thread sets _ReadEvent when a buffer is ready, and Read sets _WriteEvent
        /// once it has copied and released that buffer.
        /// </summary>
        AutoResetEvent _ReadEvent = new AutoResetEvent(false);
        AutoResetEvent _WriteEvent = new AutoResetEvent(false);

        public MediaCodecAudioDecoderDataSource(string filename, bool realtime = true)
        {
            _Filename = filename;
            _Realtime = realtime;
        }

        public MediaCodecAudioDecoderDataSource(AssetFileDescriptor assetFileDescriptor, bool realtime = true)
        {
            _AssetFileDescriptor = assetFileDescriptor;
            _Realtime = realtime;
        }

        public int AudioSampleRate
        {
            get
            {
                return _AudioSampleRate;
            }
        }

        public int AudioChannels
        {
            get
            {
                return _AudioChannels;
            }
        }

        public bool SetupMediaDataSource()
        {
            try
            {
                // A second call after a successful setup returns true without reopening the
                // source.
                if (_MediaFormat != null)
                {
                    return true;
                }

                // A non-empty file name takes precedence over the asset descriptor; with neither,
                // setup fails.
                if (_Filename != null && _Filename.Length > 0)
                {
                    _MediaExtractor = new MediaExtractor();
                    _MediaExtractor.SetDataSource(_Filename);
                }
                else if (_AssetFileDescriptor != null)
                {
                    _MediaExtractor = new MediaExtractor();
                    _MediaExtractor.SetDataSource(_AssetFileDescriptor.FileDescriptor, _AssetFileDescriptor.StartOffset, _AssetFileDescriptor.Length);
                }
                else
                {
                    return false;
                }

                for (int i = 0; i < _MediaExtractor.TrackCount; i++)
                {
                    MediaFormat format = _MediaExtractor.GetTrackFormat(i);
                    string mime = format.GetString(MediaFormat.KeyMime);
                    // Only the first track whose MIME type starts with "audio/" is selected. The
                    // sample rate and channel count stay -1 unless such a track is found.
                    if (mime.StartsWith("audio/"))
                    {
                        _MediaExtractor.SelectTrack(i);
                        _MediaFormat = format;
                        _MimeType = mime;

                        _AudioSampleRate = format.GetInteger(MediaFormat.KeySampleRate);

                        _AudioChannels = format.GetInteger(MediaFormat.KeyChannelCount);
                        break;
                    }
                }

                if (_MediaFormat != null)
                {
                    _MediaCodec = MediaCodec.CreateDecoderByType(_MimeType);
                    _MediaCodec.Configure(_MediaFormat, null, null, MediaCodecConfigFlags.None);
                    if (_MediaCodec != null)
                    {
                        return true;
                    }
                }
                // Reached when no audio track exists, so the extractor is released before
                // returning false.
                _MediaExtractor.Release();
            }
            catch (System.Exception ex)
            {
                Serilog.Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                if (_MediaExtractor != null)
                {
                    _MediaExtractor.Release();
                }
            }
            return false;
        }

        public void Start()
        {
            if (_MediaCodec != null)
            {
                _MediaCodec.Start();
                _IsDecoding = true;
                Thread decoderThread = new Thread(() =>
                {
                    Process.SetThreadPriority(Android.OS.ThreadPriority.Audio);
                    MediaCodec.BufferInfo info = new MediaCodec.BufferInfo();
                    // Monotonic start time in microseconds. Realtime pacing compares each buffer's
                    // presentation time against this base.
                    long startUs = Java.Lang.JavaSystem.NanoTime() / 1000;
                    var inputBuffers = _MediaCodec.GetInputBuffers();

                    while (_IsDecoding)
                    {
                        int inIndex = _MediaCodec.DequeueInputBuffer(TIMEOUT_US);
                        if (inIndex >= 0)
                        {
                            int sampleSize = _MediaExtractor.ReadSampleData(inputBuffers[inIndex], 0);
                            // A negative size means the extractor has no more samples. End of
                            // stream is queued, and the loop keeps draining until the decoder
                            // hands it out or Finish is called.
                            if (sampleSize >= 0)
                            {
                                _MediaCodec.QueueInputBuffer(inIndex, 0, sampleSize, _MediaExtractor.SampleTime, 0);
                                _MediaExtractor.Advance();
                            }
                            else
                            {
                                _MediaCodec.QueueInputBuffer(inIndex, 0, 0, 0, MediaCodecBufferFlags.EndOfStream);
                            }
                        }

                        // Drains every output buffer that is ready before feeding the next input,
                        // and leaves when the decoder has nothing ready within the timeout.
                        while (_IsDecoding)
                        {
                            _OutIndex = _MediaCodec.DequeueOutputBuffer(info, TIMEOUT_US);
                            // A format change carries no data and is only logged; the loop then
                            // dequeues again.
                            if (_OutIndex == (int)MediaCodecInfoState.OutputFormatChanged)
                            {
                                var outputFormat = _MediaCodec.OutputFormat;
                                Serilog.Log.ForContext("TAG", TAG).Debug("New format {0}", outputFormat);
                            }
                            else if (_OutIndex == (int)MediaCodecInfoState.TryAgainLater)
                            {
                                break;
                            }
                            else if (_OutIndex >= 0)
                            {
                                //// signal usage
                                _ReadEvent.Set();
                                //// wait to be read
                                _WriteEvent.WaitOne();

                                // After the last decoded buffer, decoding ends, and Read then
                                // returns 0 as end of stream.
                                if ((info.Flags & MediaCodecBufferFlags.EndOfStream) != 0)
                                {
                                    _IsDecoding = false;
                                }

                                if (_Realtime && _IsDecoding)
                                {
                                    // Measures how far ahead of the clock this buffer is. A buffer
                                    // at 500000 µs, reached 200000 µs after the start, gives
                                    // 300000 µs, so the thread sleeps 300 ms before decoding
                                    // further, which keeps delivery at playback speed.
                                    long delayUs = info.PresentationTimeUs + startUs - Java.Lang.JavaSystem.NanoTime() / 1000;
                                    if (delayUs > 0)
                                    {
                                        Thread.Sleep((int)(delayUs / 1000));
                                    }
                                }
                            }
                        }
                    }

                    // Wakes any reader waiting on _ReadEvent so that it is not blocked forever
                    // after decoding stops; with no buffer index, it returns 0.
                    _OutIndex = -1;
                    _ReadEvent.Set();
                    // Cleanup runs on the decoder thread after the loop, whether the loop ended by
                    // end of stream or by Finish.
                    _MediaExtractor.Release();
                    _MediaExtractor.Dispose();
                    _MediaCodec.Stop();
                    _MediaCodec.Release();
                    _MediaCodec.Dispose();
                });
                decoderThread.Start();
            }
        }

        /// <summary>
        /// Ends decoding from the reader's side; the audio encoder calls this once Read returns 0
        /// or less.
        /// </summary>
        public void Finish()
        {
            _IsDecoding = false;
            // Wakes the decoder thread if it waits for a buffer to be read, so that it stops.
            _WriteEvent.Set();
        }

        public int Read(ByteBuffer buffer)
        {
            // Before Start, or after decoding ends, the method returns 0 without waiting.
            if (_IsDecoding)
            {
                //// wait until you can read
                _ReadEvent.WaitOne();

                // After the final wakeup the index is -1. In that case the method returns 0,
                // which the encoder treats as end of stream.
                if (_OutIndex >= 0)
                {
                    var outputBuffers = _MediaCodec.GetOutputBuffers();
                    ByteBuffer outputBuffer = outputBuffers[_OutIndex];

                    // Copies the decoded bytes from the output buffer's position to its limit. The
                    // caller's buffer must have room for all of them, or the put throws.
                    buffer.Put(outputBuffer);

                    // Returns the output buffer to the decoder on the reader's thread. The decoder
                    // thread stays blocked until the set below lets it go on.
                    _MediaCodec.ReleaseOutputBuffer(_OutIndex, false);

                    //// notify that the read is done
                    _WriteEvent.Set();

                    // Returns the number of bytes copied, which is where the put left the
                    // cleared buffer's position.
                    return buffer.Position();
                }
            }

            return 0;
        }
    }
}
