/*
 * Captures microphone audio as an IMediaDataSource. SetupMediaDataSource sizes the capture buffer
 * and creates the recorder, Start begins capture, each Read copies one frame of bytes into the
 * caller's buffer, and Finish stops and releases the recorder. Setup has to succeed before Start,
 * because Start reads the recorder's state directly.
 */
using Java.Nio;
using Android.Media;

namespace SelreBex.RecordManagerXamarin
{
    public class AudioRecordDataSource : IMediaDataSource
    {
        static readonly int AUDIO_SAMPLES_PER_FRAME = 2048;
        static readonly int AUDIO_FRAMES_PER_BUFFER = 25;

        int _AudioSampleRate;
        ChannelIn _AudioChannelIn;
        Encoding _AudioEncoding;

        AudioRecord _AudioRecord;

        public AudioRecordDataSource(int audioSampleRate, ChannelIn audioChannelIn, Encoding audioEncoding)
        {
            _AudioSampleRate = audioSampleRate;
            _AudioChannelIn = audioChannelIn;
            _AudioEncoding = audioEncoding;
        }

        public bool SetupMediaDataSource()
        {
            int minBufferSize = AudioRecord.GetMinBufferSize(_AudioSampleRate, _AudioChannelIn, _AudioEncoding);
            // The default capacity is 2048 × 25 = 51200 bytes.
            int audioBufferSize = AUDIO_SAMPLES_PER_FRAME * AUDIO_FRAMES_PER_BUFFER;

            if (audioBufferSize < minBufferSize)
            {
                // When the platform minimum is larger, it is rounded up to the next multiple of
                // 2048 and then doubled; a minimum of 60000 gives (29 + 1) × 2048 × 2 = 122880.
                audioBufferSize = ((minBufferSize / AUDIO_SAMPLES_PER_FRAME) + 1) * AUDIO_SAMPLES_PER_FRAME * 2;
            }

            _AudioRecord = new AudioRecord(AudioSource.Mic, _AudioSampleRate, _AudioChannelIn, _AudioEncoding, audioBufferSize);

            return (_AudioRecord != null && _AudioRecord.State == State.Initialized);
        }

        public void Start()
        {
            if(_AudioRecord.State == State.Initialized)
            {
                _AudioRecord.StartRecording();
            }
        }

        public void Finish()
        {
            if (_AudioRecord != null)
            {
                if (_AudioRecord.RecordingState == RecordState.Recording)
                {
                    _AudioRecord.Stop();
                }
                _AudioRecord.Release();
                _AudioRecord.Dispose();
            }
        }

        public int Read(ByteBuffer buffer)
        {
            if (_AudioRecord != null && _AudioRecord.RecordingState == RecordState.Recording)
            {
                return _AudioRecord.Read(buffer, AUDIO_SAMPLES_PER_FRAME);
            }
            // Returns 0 when not recording, which the audio encoder takes as end of stream.
            return 0;
        }
    }
}
