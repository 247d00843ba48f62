/*
 * Encodes audio from an IMediaDataSource with a MediaCodec encoder on a dedicated thread.
 * SetupRecording prepares the source and configures the encoder. StartRecording starts the codec,
 * registers it with the muxer and starts the source. The thread then queues one input buffer per
 * Encode call until the source ends or recording stops, and either way it ends by queuing an empty
 * end-of-stream buffer and finishing the source.
 */
using System.Threading;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Java.Nio;

namespace SelreBex.RecordManagerXamarin
{
    public class MediaCodecAudioEncoder : IMediaCodecEncoder
    {
        static readonly string TAG = "MediaCodecAudioEncoder";

        int _AudioSampleRate;
        int _AudioChannels;
        int _AudioBitRate;
        string _AudioMimeType;

        IMediaDataSource _MediaDataSource;

        public MediaCodecAudioEncoder(int audioSampleRate, int audioChannels, int audioBitRate, string audioMimeType, IMediaDataSource mediaDataSource)
        {
            _AudioSampleRate = audioSampleRate;
            _AudioChannels = audioChannels;
            _AudioBitRate = audioBitRate;
            _AudioMimeType = audioMimeType;

            _MediaDataSource = mediaDataSource;
        }

        public override bool SetupRecording()
        {
            // The encoder is created only after the source is ready; a failed source setup returns
            // false with no codec.
            bool res = _MediaDataSource.SetupMediaDataSource();

            if (res)
            {
                _MediaCodec = MediaCodec.CreateEncoderByType(_AudioMimeType);
                Serilog.Log.ForContext("TAG", TAG).Information("AudioCodec: {0}", _MediaCodec.Name);

                MediaFormat mediaFormat = MediaFormat.CreateAudioFormat(_AudioMimeType, _AudioSampleRate, _AudioChannels);
                mediaFormat.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
                // Any channel count other than 1 gets the stereo mask.
                mediaFormat.SetInteger(MediaFormat.KeyChannelMask, (_AudioChannels == 1 ? (int)ChannelOut.FrontCenter : (int)ChannelOut.Stereo));
                mediaFormat.SetInteger(MediaFormat.KeyBitRate, _AudioBitRate);
                mediaFormat.SetInteger(MediaFormat.KeyChannelCount, _AudioChannels);

                _MediaCodec.Configure(mediaFormat, null, null, MediaCodecConfigFlags.Encode);

                return true;
            }

            return false;
        }

        public override void StartRecording(long startTimestamp, Muxer muxer)
        {
            base.StartRecording(startTimestamp, muxer);

            _MediaDataSource.Start();

            Thread encoderThread = new Thread(() =>
            {
                Process.SetThreadPriority(Android.OS.ThreadPriority.Audio);

                while (_IsRecording && !_EosSent)
                {
                    // Input timestamps are wall-clock microseconds since 1970, taken at the moment
                    // of queuing.
                    Encode(GetTimeStamp());
                }

                // When FinishRecording cleared the flag before the source ended, this extra call
                // reaches the not-recording branch of FillByteBuffer and queues end of stream.
                if (!_EosSent)
                {
                    Encode(GetTimeStamp());
                }
            });
            encoderThread.Start();
        }

        protected override int FillByteBuffer(ByteBuffer byteBuffer)
        {
            if (_IsRecording)
            {
                int numBytes = _MediaDataSource.Read(byteBuffer);
                // A source that has ended, or failed, returns 0 or less: end of stream is queued,
                // and the source is finished.
                if (numBytes <= 0)
                {
                    _EosSent = true;
                    _MediaDataSource.Finish();
                    return 0;
                }
                // Setting the position and then flipping leaves the buffer at position 0 with
                // limit numBytes; 2048 bytes read give a 2048-byte window.
                byteBuffer.Position(numBytes);
                byteBuffer.Flip();

                return numBytes;
            }
            else
            {
                Serilog.Log.ForContext("TAG", TAG).Information("Wirte Audio EOS");

                _EosSent = true;
                _MediaDataSource.Finish();

                return 0;
            }
        }
    }
}
