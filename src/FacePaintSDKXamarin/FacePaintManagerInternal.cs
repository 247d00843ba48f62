/*
 * Manager subclass that keeps a typed reference to the internal SDK instance and exposes its extra
 * operations. These are per-stage rates, product definitions, asset and device profile folders,
 * applying a look, and purging the texture cache. Each method forwards straight to the native
 * call.
 */
using System;
using SelreBex.swig.FacePaintSDK;

namespace SelreBex.FacePaintSDKXamarin
{
    public class FacePaintManagerInternal : FacePaintManager
    {
		private readonly IFacePaintInternal _FacePaintInternal = null;

        /// <summary>
        /// No base constructor is named, so the protected parameterless one runs first and builds
        /// the callbacks and input thread. This body then repeats the licensed base setup on its
        /// own SDK instance.
        /// </summary>
        public FacePaintManagerInternal(String licenseString)
        {
            _FacePaintInternal = FacePaintSDK.CreateFacePaintInternal(licenseString);
            _FacePaint = _FacePaintInternal;


            _FacePaint.AddCalibrationCallback(_CalibrationCallback);
            _FacePaint.AddPreprocessingCallback(_PreprocessingCallback);
            _FacePaint.AddTriggerFireCallback(_TriggerFireCallback);
            _FacePaint.AddLoggingCallback(_LoggingCallback);
            _FacePaint.AddOutputCallback(_OutputCallback);
            _OutputFrame = _FacePaint.CreateOutputFrame();

            // create the input buffers to help smooth out/sync the video and images
            for (int i = 0; i < NUM_FRAMES_IN_BUFFER; i++)
            {
                _InputFrameBuffer.Add(_FacePaint.CreateInputFrame());
            }

            _InputFrameBufferIndex = 0;

            // By default we do not want to extract the source image
            SetExtractSourceImage(false);
        }

        public double GetFaceDetectionNodeFps()
        {
            return _FacePaintInternal.GetFaceDetectionNodeFps();
        }

        public double GetImageConvNodeFps()
        {
            return _FacePaintInternal.GetImageConvNodeFps();
        }

        public double GetIntegralImageNodeFps()
        {
            return _FacePaintInternal.GetIntegralImageNodeFps();
        }

        public double GetTrackingNodeFps()
        {
            return _FacePaintInternal.GetTrackingNodeFps();
        }

        public double GetPaintingNodeFps()
        {
            return _FacePaintInternal.GetPaintingNodeFps();
        }

        /// <summary>
        /// Each add and apply method returns the native boolean result unchanged.
        /// </summary>
        public bool addProductDefinitions(string jsonString)
        {
            return _FacePaintInternal.AddProductDefinitions(jsonString);
        }

        public bool addRegionAssets(string makeupRegionFolder)
        {
            return _FacePaintInternal.AddRegionAssets(makeupRegionFolder);
        }

        public bool addDeviceProfile(string deviceProfileFolder) {
            return _FacePaintInternal.AddDeviceProfile(deviceProfileFolder);
        }

        public bool addTextureAssets(string makeupTextureFolder) {
            return _FacePaintInternal.AddTextureAssets(makeupTextureFolder);
        }

        public bool applyLookToModel(string jsonString) {
            return _FacePaintInternal.ApplyLookToModel(jsonString);
        }

        public void purgeTextureCache() {
            _FacePaintInternal.PurgeTextureCache();
        }
    }
}
