/*
 * Records H.264 video and audio/mp4a-latm audio with Android MediaCodec encoders that feed one
 * shared Muxer for the output file. Depending on the constructor, audio comes from the microphone
 * or from decoding an asset or a file. It reaches the audio encoder through the data source given
 * at construction, so WriteAudioSampleBuffer writes nothing. The required order is SetupRecording,
 * then StartRecording with the first frame's timestamp, then repeated WriteVideoSampleBuffer
 * calls, then FinishRecording, which hands the completion callback to the muxer.
 */
using System;
using System.Text;
using Android.Media;
using Android.OS;
using Java.IO;
using Java.Nio;
using Serilog;

namespace SelreBex.RecordManagerXamarin
{
	public class VideoRecorder_MediaCodec: IVideoRecorder
	{
		static readonly string TAG = "VideoRecorder_MediaCodec";
		static readonly ChannelIn AUDIO_CHANNEL_IN = ChannelIn.Mono;
		static readonly Android.Media.Encoding AUDIO_ENCODING = Android.Media.Encoding.Pcm16bit;  // AudioFormat.ENCODING_PCM_16BIT
		static readonly string AUDIO_MIME_TYPE = "audio/mp4a-latm";
		static readonly string VIDEO_MIME_TYPE = "video/avc";       // H264 Advanced Video Coding
		/// <summary>
		/// IsHardwareCodecSupported treats an encoder with this name as not hardware.
		/// </summary>
		static readonly string SOFTWARE_ENCODER_NAME = "OMX.google.h264.encoder";
		static readonly int VIDEO_FRAMERATE = 25;
		static readonly int VIDEO_IFRAME_INTERVAL = 10;

		Muxer _Muxer = null;
		MediaCodecAudioEncoder _AudioEncoder = null;
		MediaCodecVideoEncoder _VideoEncoder = null;
		bool _RecordAudio = false;

		/// <summary>
		/// Runs once before the class is first used and only logs each encoder's supported types
		/// and colour formats. A failure is logged and does not stop the class from loading.
		/// </summary>
		static VideoRecorder_MediaCodec()
		{
			try {
				for (int i = 0; i < MediaCodecList.CodecCount; i++) {
					MediaCodecInfo codecInfo = MediaCodecList.GetCodecInfoAt(i);
					if (!codecInfo.IsEncoder) {
						continue;
					}

					string[] types = codecInfo.GetSupportedTypes();
					Log.ForContext("TAG", TAG, false).Information("Encoder: {0} {1}", codecInfo.Name, types);
					foreach (string type in types) {
						MediaCodecInfo.CodecCapabilities capabilities = codecInfo.GetCapabilitiesForType(type);
						Log.Information("{0}", capabilities.ColorFormats);
					}
				}
			} catch (Exception e) {
				Log.ForContext("TAG", TAG, false).Error(e, string.Empty);
			}
		}

		public VideoRecorder_MediaCodec(int videoWidth, int videoHeight, int videoBitRate, 
			                            int audioSampleRate=0, int audioChannels=0, int audioBitRate=0)
		{
			AudioRecordDataSource audioRecordSource = new AudioRecordDataSource(audioSampleRate, AUDIO_CHANNEL_IN, AUDIO_ENCODING);
			_AudioEncoder = new MediaCodecAudioEncoder(audioSampleRate, audioChannels, audioBitRate, AUDIO_MIME_TYPE, audioRecordSource);

			_VideoEncoder = new MediaCodecVideoEncoder(videoWidth, videoHeight, videoBitRate, 
				                                       VIDEO_MIME_TYPE, VIDEO_FRAMERATE, VIDEO_IFRAME_INTERVAL);
		
			// Audio is recorded only when rate, channels and bitrate are all nonzero. The
			// microphone source and audio encoder are still constructed otherwise.
			_RecordAudio = (audioSampleRate != 0 && audioChannels != 0 && audioBitRate != 0);
		}

		public VideoRecorder_MediaCodec(int videoWidth, int videoHeight, int videoBitRate, 
			                            int audioBitRate, Android.Content.Res.AssetFileDescriptor assetFileDescriptor)
		{
			MediaCodecAudioDecoderDataSource audioDecoderSource = new MediaCodecAudioDecoderDataSource(assetFileDescriptor, true);
			// This call must come first, because the encoder below reads the decoded sample rate
			// and channel count from the data source.
			audioDecoderSource.SetupMediaDataSource();
			_AudioEncoder = new MediaCodecAudioEncoder(audioDecoderSource.AudioSampleRate, audioDecoderSource.AudioChannels, audioBitRate, AUDIO_MIME_TYPE, audioDecoderSource);

			_VideoEncoder = new MediaCodecVideoEncoder(videoWidth, videoHeight, videoBitRate, VIDEO_MIME_TYPE, 
				                                       VIDEO_FRAMERATE, VIDEO_IFRAME_INTERVAL);

			_RecordAudio = (audioBitRate != 0 && assetFileDescriptor != null);
		}

		public VideoRecorder_MediaCodec(int videoWidth, int videoHeight, int videoBitRate, int audioBitRate,
			                            string filename)
		{
			MediaCodecAudioDecoderDataSource audioDecoderSource = new MediaCodecAudioDecoderDataSource(filename, true);
			audioDecoderSource.SetupMediaDataSource();
			_AudioEncoder = new MediaCodecAudioEncoder(audioDecoderSource.AudioSampleRate, audioDecoderSource.AudioChannels, audioBitRate,
				AUDIO_MIME_TYPE, audioDecoderSource);

			_VideoEncoder = new MediaCodecVideoEncoder(
				videoWidth, videoHeight, videoBitRate, VIDEO_MIME_TYPE, VIDEO_FRAMERATE, VIDEO_IFRAME_INTERVAL);

			// Audio is kept only with a nonzero bitrate and a non-empty file name.
			_RecordAudio = (audioBitRate != 0 && filename != null && filename.Length > 0);
		}

		public static bool IsHardwareCodecSupported()
		{
			try {
				using (MediaCodec codec = MediaCodec.CreateEncoderByType(VIDEO_MIME_TYPE)) {
					// Returns true only on API level 18 or later, when the default H.264 encoder
					// is not the software one. Older API levels and any exception give false.
					if ((int)Build.VERSION.SdkInt >= 18) {
						bool ret = codec.CodecInfo.Name != SOFTWARE_ENCODER_NAME;
						codec.Release();
						codec.Dispose();
						return ret;
					}
					codec.Release();
				}
			} catch (Exception e) {
				Log.ForContext("TAG", TAG, false).Error(e, string.Empty);
			}
			return false;
		}

		public override bool SetupRecording(string filename)
		{
			try {
				_Muxer = new Muxer(filename);
				// The muxer is created first. If audio setup fails, the video encoder is not set
				// up and false is returned. The audio encoder is set up even when audio will not
				// be recorded.
				if (!_AudioEncoder.SetupRecording() || !_VideoEncoder.SetupRecording()) {
					return false;
				}
			} catch (Exception e) {
				Log.ForContext("TAG", TAG, false).Error(e, string.Empty);
				return false;
			}

			_IsRecording = true;
			return true;
		}


		public override void StartRecording(long startTimestamp)
		{
			// Both encoders share the muxer and take the first frame's timestamp as their start
			// time.
			_VideoEncoder.StartRecording(startTimestamp, _Muxer);
			if (_RecordAudio) {
				_AudioEncoder.StartRecording(startTimestamp, _Muxer);
			}
		}

		public override bool WriteVideoSampleBuffer(IntPtr sampleBuffer, long timeStamp)
		{
			// The pointer is stored before Encode, which uses it together with the timestamp. The
			// method returns true either way.
			_VideoEncoder.SetSampleBuffer(sampleBuffer);
			_VideoEncoder.Encode(timeStamp);
			return true;
		}

		public override bool WriteAudioSampleBuffer(object sampleBuffer, int length)
		{
			return false;
		}

		public override void CancelRecording()
		{
			// Finalises like a normal finish, but with a null callback, so no result is reported.
			FinishRecording(null);
		}

		public override void FinishRecording(Action<bool> finishCallback)
		{
			try {
				// The callback goes to the muxer before the encoders are finished, so the muxer
				// can report the result.
				_Muxer.SetFinishCallback(finishCallback);
				_IsRecording = false;
				if (_RecordAudio) {
					_AudioEncoder.FinishRecording();
				}
				_VideoEncoder.FinishRecording();
			} catch (Exception e) {
				Log.ForContext("TAG", TAG, false).Error(e, string.Empty);
				// On an exception the muxer is forced to stop, and the callback, if there is one,
				// receives false.
				_Muxer.ForceStopMuxer();
				if (finishCallback != null) {
					finishCallback.Invoke(false);
				}
			}
		}
	}
}
