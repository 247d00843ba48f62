/*
 * Encodes BGRA frames supplied by the caller into video with a MediaCodec encoder, using no thread
 * of its own. SetupRecording creates the encoder and picks an input color layout from its
 * capabilities. SetSampleBuffer points at a frame, and each Encode call has a native routine
 * convert that frame straight into the encoder's input buffer. FinishRecording queues the
 * end-of-stream buffer on the caller's thread.
 */
using System;
using System.Runtime.InteropServices;
using Android.Media;
using Java.Nio;

namespace SelreBex.RecordManagerXamarin
{
    public class MediaCodecVideoEncoder : IMediaCodecEncoder
    {
        static readonly string TAG = "MediaCodecVideoEncoder";

        /// <summary>
        /// RGBA -> I420
        /// </summary>
        [DllImport("FacePaintSDK", EntryPoint = "convertBGRAToI420")]
        static extern void ConvertBGRAToI420(IntPtr rgbaBuf, IntPtr yuvBuf, int width, int height);

        /// <summary>
        /// RGBA -> NV21
        /// </summary>
        [DllImport("FacePaintSDK", EntryPoint = "convertBGRAToNV21")]
        static extern void ConvertBGRAToNV21(IntPtr rgbaBuf, IntPtr yuvBuf, int width, int height);

        /// <summary>
        /// Used when the encoder takes a semi-planar 4:2:0 layout.
        /// </summary>
        [DllImport("FacePaintSDK", EntryPoint = "convertBGRAToNV12")]
        static extern void ConvertBGRAToNV12(IntPtr rgbaBuf, IntPtr yuvBuf, int width, int height);

        /// <summary>
        /// The two byte layouts the native converters write; GetVideoColorFormat sets which one is
        /// used.
        /// </summary>
        enum VideoColorFormat
        {
            I420,
            NV12
        }

        int _VideoWidth;
        int _VideoHeight;
        int _VideoBitRate;
        string _VideoMimeType;
        int _VideoFramerate;
        int _VideoIframeInterval;

        int _SampleBufferLength;

        VideoColorFormat _VideoColorFormat;

        protected IntPtr _SampleBuffer;

        public MediaCodecVideoEncoder(int videoWidth, int videoHeight, int videoBitRate, string videoMimeType, int videoFramerate, int videoIframeInterval)
        {
            _VideoWidth = videoWidth;
            _VideoHeight = videoHeight;
            _VideoBitRate = videoBitRate;
            _VideoMimeType = videoMimeType;
            _VideoFramerate = videoFramerate;
            _VideoIframeInterval = videoIframeInterval;

            // 4:2:0 video needs 1.5 bytes per pixel, so 1280 × 720 gives 1382400 bytes.
            _SampleBufferLength = (int)(_VideoWidth * _VideoHeight * 1.5);
        }

        public override bool SetupRecording()
        {
            try
            {
                _MediaCodec = MediaCodec.CreateEncoderByType(_VideoMimeType);
                Serilog.Log.ForContext("TAG", TAG).Information("VideoCodec: {0}", _MediaCodec.Name);

                MediaFormat mediaFormat = MediaFormat.CreateVideoFormat(_VideoMimeType, _VideoWidth, _VideoHeight);
                // The color format can only be chosen after the codec exists, since it is read
                // from that codec's capabilities.
                mediaFormat.SetInteger(MediaFormat.KeyColorFormat, (int)GetVideoColorFormat());
                mediaFormat.SetInteger(MediaFormat.KeyBitRate, _VideoBitRate);
                mediaFormat.SetInteger(MediaFormat.KeyFrameRate, _VideoFramerate);
                mediaFormat.SetInteger(MediaFormat.KeyIFrameInterval, _VideoIframeInterval);

                _MediaCodec.Configure(mediaFormat, null, null, MediaCodecConfigFlags.Encode);
            }
            catch (Exception ex)
            {
                Serilog.Log.ForContext("TAG", TAG).Error(ex, string.Empty);
                if (_MediaCodec != null)
                {
                    _MediaCodec.Release();
                }
                // An unsupported color format or a codec error lands here; any codec already
                // created is released before returning false.
                return false;
            }
            return _MediaCodec != null;
        }

        /// <summary>
        /// Only the pointer is stored, and the next Encode reads it. It must point at a BGRA frame
        /// of the configured width and height until that call returns.
        /// </summary>
        public void SetSampleBuffer(IntPtr sampleBuffer)
        {
            _SampleBuffer = sampleBuffer;
        }

        public override void FinishRecording()
        {
            base.FinishRecording();

            // Encode waits without a timeout for an input buffer, so this call can block the
            // caller until the encoder frees one.
            if (!_EosSent)
            {
                Encode(GetTimeStamp());
            }
        }

        /// <summary>
        /// Returns the first entry in the codec's color format list that maps to a known layout,
        /// and records that layout: semi-planar variants select NV12 and planar variants select
        /// I420. With no match it throws, which SetupRecording catches.
        /// </summary>
        protected MediaCodecCapabilities GetVideoColorFormat()
        {
            var capabilities = _MediaCodec.CodecInfo.GetCapabilitiesForType(_VideoMimeType);
            foreach (var i in capabilities.ColorFormats)
            {
                switch ((MediaCodecCapabilities)i)
                {
                    case MediaCodecCapabilities.Formatyuv420semiplanar:
                    case MediaCodecCapabilities.Formatyuv420packedsemiplanar:
                    case MediaCodecCapabilities.TiFormatyuv420packedsemiplanar:
                    case MediaCodecCapabilities.Qcomformatyuv420semiplanar:
                        _VideoColorFormat = VideoColorFormat.NV12;
                        return (MediaCodecCapabilities)i;
                    case MediaCodecCapabilities.Formatyuv420planar:
                    case MediaCodecCapabilities.Formatyuv420packedplanar:
                        _VideoColorFormat = VideoColorFormat.I420;
                        return (MediaCodecCapabilities)i;
                }
            }
            throw new Exception("Unsupported color format");
        }

        protected override int FillByteBuffer(ByteBuffer byteBuffer)
        {
            if (_IsRecording)
            {
                if (_VideoColorFormat == VideoColorFormat.NV12)
                {
                    // The converter writes into the input buffer's native memory, so the buffer
                    // must be direct and hold at least _SampleBufferLength bytes.
                    ConvertBGRAToNV12(_SampleBuffer, byteBuffer.GetDirectBufferAddress(), _VideoWidth, _VideoHeight);
                }
                else
                {
                    ConvertBGRAToI420(_SampleBuffer, byteBuffer.GetDirectBufferAddress(), _VideoWidth, _VideoHeight);
                }

                // Encode queues the returned length from offset 0.
                byteBuffer.Position(_SampleBufferLength);
                return _SampleBufferLength;
            }
            else
            {
                Serilog.Log.ForContext("TAG", TAG).Information("Wirte Video EOS");

                _EosSent = true;
                return 0;
            }
        }
    }
}
