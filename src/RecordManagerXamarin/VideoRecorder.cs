/*
 * Records through the native FFmpegManager library. SetupRecording opens the output file with the
 * video and audio settings and, when the audio bitrate is positive, prepares an Android
 * AudioRecord on the microphone. StartRecording starts the microphone and a capture thread that
 * reads 16-bit PCM chunks into the library, while video frames arrive through
 * WriteVideoSampleBuffer. FinishRecording and CancelRecording share one teardown that ends the
 * capture thread before finalising the file; only FinishRecording reports a result.
 */
using Android.Runtime;
using System;
using System.Runtime.InteropServices;
using Android.Media;

namespace SelreBex.RecordManagerXamarin
{
	public class VideoRecorder : IVideoRecorder
	{       
        ChannelIn AUDIO_CHANNEL_IN = ChannelIn.Mono;
        // AudioFormat.ENCODING_PCM_16BIT
        Android.Media.Encoding AUDIO_ENCODING = Android.Media.Encoding.Pcm16bit;

        int AUDIO_CAPTURE_DELAY = 100000; // micro seconds, 0.1 sec

        int _VideoWidth = 0;
        int _VideoHeight = 0;
        int _VideoBitRate = 0;
        /// <summary>
        /// Stays -1 when the constructor without a quality argument is used, and is passed to
        /// setupRecording unchanged.
        /// </summary>
        int _VideoQuality = -1;
        int _AudioSampleRate = 0;
        int _AudioChannels = 0;
        int _AudioBitRate = 0;

        /// <summary>
        /// Becomes true on the first accepted video frame and is the success value that
        /// FinishRecording reports.
        /// </summary>
        bool _FirstFrameWritten = false;

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern void init();

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern bool setupRecording(string filename, int videoWidth, int videoHeight, int videoBitRate, int videoQuality, int audioSampleRate, int audioChannels, int audioBitRate);

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern int getNumAudioSamplesInFrame();

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern void setAudioCaptureDelay(int microSeconds);

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern void writeAudioBuffer(IntPtr byteArray, int numSamples);

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern void writeVideoBuffer(IntPtr byteArray, long timeStamp);

        [DllImport("FFmpegManager", CharSet = CharSet.Ansi)]
        private static extern void finishVideo();

        byte[] _AudioBuffer = null;
        AudioRecord _AudioRecord = null;
        System.Threading.Thread _CaptureThread = null;

        public VideoRecorder(int videoWidth, int videoHeight, int videoBitRate, int audioSampleRate, int audioChannels, int audioBitRate)
        {
            _VideoWidth = videoWidth;
            _VideoHeight = videoHeight;
            _VideoBitRate = videoBitRate;

            _AudioSampleRate = audioSampleRate;
            _AudioChannels = audioChannels;
            _AudioBitRate = audioBitRate;

            // Each instance calls init once, before any other native call.
            init();
        }

        public VideoRecorder(int videoWidth, int videoHeight, int videoBitRate, int videoQuality, int audioSampleRate, int audioChannels, int audioBitRate)
        {
            _VideoWidth = videoWidth;
            _VideoHeight = videoHeight;
            _VideoBitRate = videoBitRate;
            _VideoQuality = videoQuality;

            _AudioSampleRate = audioSampleRate;
            _AudioChannels = audioChannels;
            _AudioBitRate = audioBitRate;

            init();
        }

        public override bool SetupRecording(string filename)
        {
            bool ret = setupRecording(filename, _VideoWidth, _VideoHeight, _VideoBitRate, _VideoQuality, _AudioSampleRate, _AudioChannels, _AudioBitRate);
            
            if (_AudioBitRate > 0)
            {
                // The AudioRecord's internal buffer is twice the platform minimum for this rate,
                // in mono 16-bit PCM.
                int recorderBufferSize = AudioRecord.GetMinBufferSize(_AudioSampleRate, AUDIO_CHANNEL_IN, AUDIO_ENCODING) * 2;
                int numSamples = getNumAudioSamplesInFrame();
                // For example, 1024 samples per encoder frame need 1024 × 2 = 2048 bytes, so each
                // read asks for one frame's worth.
                int bufferSize = numSamples * 2; // 16 bit sample
                _AudioBuffer = new byte[bufferSize];

                _AudioRecord = new AudioRecord(AudioSource.Mic, _AudioSampleRate, AUDIO_CHANNEL_IN, AUDIO_ENCODING, recorderBufferSize);

                setAudioCaptureDelay(AUDIO_CAPTURE_DELAY);
            }

            // Set from the native result only after the audio setup, so a failed setupRecording
            // makes every later write return false.
            _IsRecording = ret;
            _FirstFrameWritten = false;
            return ret;
        }

        public override void StartRecording(long startTimestamp)
        {
            // When no audio was set up, no thread is started and only video is written.
            if (_AudioRecord != null)
            {
                _AudioRecord.StartRecording();

                // create capture thread

                _CaptureThread = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                    // This function is called from a separate thread.
                    while (_IsRecording) {
                        // The loop ends when FinishRecording or CancelRecording clears
                        // _IsRecording. They wait for the thread to end before they release
                        // the microphone and finalise the file.
                        int bytes = _AudioRecord.Read(_AudioBuffer, 0, _AudioBuffer.Length);
                        // Read returns a byte count, and halving it gives the 16-bit sample count,
                        // for example 2048 bytes → 1024 samples. Results of zero or below are
                        // skipped.
                        if (bytes > 0) {
                            WriteAudioSampleBuffer(_AudioBuffer, bytes / 2);
                        }
                    }
                }));
                _CaptureThread.Start();
            }
        }

        public override bool WriteVideoSampleBuffer(IntPtr sampleBuffer, long timeStamp)
        {
            // Frames are rejected while not recording or when the pointer is zero; accepted frames
            // reach the native side with their timestamp.
            if (!_IsRecording)
            {
                return false;
            }
            if (sampleBuffer != IntPtr.Zero)
            {
                writeVideoBuffer(sampleBuffer, timeStamp);
                _FirstFrameWritten = true;
                return true;
            }
            return false;
        }

        public override bool WriteAudioSampleBuffer(object sampleBuffer, int numSamples)
        {
            if (!_IsRecording)
            {
                return false;
            }

            // Only byte arrays are written, pinned for the native call. Any other sample object is
            // ignored, but the method still returns true.
            byte[] byteBuff = sampleBuffer as byte[];
            if (byteBuff != null)
            {
                unsafe {
                    fixed (byte* p = byteBuff) {
                        IntPtr bufferPointer = (IntPtr)p;
                        writeAudioBuffer(bufferPointer, numSamples);
                        return true;
                    }
                }
            }
            return true;
        }

        public override void CancelRecording()
        {
			_IsRecording = false;

            if (_AudioRecord != null)
            {
                // The microphone is stopped and the capture thread joined before Release, so
                // finishVideo runs only after the last audio write.
                _AudioRecord.Stop();
                if (_CaptureThread != null)
                {
                    _CaptureThread.Join();
                }
                _AudioRecord.Release();
                _AudioRecord = null;
            }

            finishVideo();
        }

        /// <summary>
        /// Same teardown as CancelRecording, plus the callback. It receives false when no video
        /// frame was written since SetupRecording.
        /// </summary>
        public override void FinishRecording(Action<bool> finishCallback)
        {
            _IsRecording = false;

            if (_AudioRecord != null)
            {
                _AudioRecord.Stop();
                if (_CaptureThread != null)
                {
                    _CaptureThread.Join();
                }
                _AudioRecord.Release();
                _AudioRecord = null;
            }

            finishVideo();

            finishCallback(_FirstFrameWritten);
        }
	}
}
