/*
 * Declares the P/Invoke surface that the FacePaintSDK proxy classes call: engine creation and
 * destruction, engine control, image and frame access, point and rectangle reads, and callback
 * wiring. Apart from the factories, new_ constructors and the upcast, every entry takes the native
 * object as its first argument in a HandleRef. Each returns either a primitive or a bare IntPtr
 * that the caller must wrap. Control goes from a proxy into one of these stubs and across into the
 * native library. For callbacks it comes back out through delegates installed by the
 * director_connect entries. The class holds no state, so nothing here tracks which native pointers
 * are still live.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native entry points of the FacePaintSDK library behind the proxy classes. Each one is
/// exported by libFacePaintSDK.so as CSharp_ followed by its name here.
/// </summary>
class FacePaintSDKPINVOKE {

  /// <summary>
  /// Returns a bare pointer to a new native engine built from the string argument. Nothing here
  /// wraps or frees it. No CallingConvention or CharSet is set anywhere in this class, so the
  /// platform default calling convention applies, and strings go out as null-terminated native
  /// copies that exist only for the duration of the call.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_CreateFacePaint")]
  public static extern IntPtr CreateFacePaint(string jarg1);

  /// <summary>
  /// Separate factory with the same string-in, pointer-out shape. Its result is likewise unowned
  /// until the caller wraps it.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_CreateFacePaintInternal")]
  public static extern IntPtr CreateFacePaintInternal(string jarg1);

  /// <summary>
  /// The HandleRef keeps the passed wrapper reachable until this native call returns, so a
  /// finalizer cannot release it mid-call. Afterwards the wrapped pointer must not be handed to any
  /// other entry.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_DestroyFacePaint")]
  public static extern void DestroyFacePaint(HandleRef jarg1);

  /// <summary>
  /// The three calibration notifications below call the callback object's own native methods. They
  /// carry only the callback handle and no calibration data.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_ICalibrationCallback_OnCalibrationFinished")]
  public static extern void ICalibrationCallback_OnCalibrationFinished(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_ICalibrationCallback_OnCalibrationReset")]
  public static extern void ICalibrationCallback_OnCalibrationReset(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_ICalibrationCallback_OnCalibrationStarted")]
  public static extern void ICalibrationCallback_OnCalibrationStarted(HandleRef jarg1);

  /// <summary>
  /// Gives native code three delegates, matched by position to the three calibration notifications.
  /// The marshaler turns each delegate into a function pointer that stays valid only while the
  /// delegate object is alive. Those delegates must therefore stay referenced, for example in
  /// fields, for as long as the native callback can fire. Swapping their order would still compile.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_ICalibrationCallback_director_connect")]
  public static extern void ICalibrationCallback_director_connect(HandleRef jarg1, ICalibrationCallback.SwigDelegateICalibrationCallback_0 jarg2, ICalibrationCallback.SwigDelegateICalibrationCallback_1 jarg3, ICalibrationCallback.SwigDelegateICalibrationCallback_2 jarg4);

  /// <summary>
  /// No MarshalAs is applied, so bool results and arguments throughout use the runtime's default
  /// four-byte bool marshaling, and the native signatures must agree with it. A false result is not
  /// turned into an exception here; callers have to check it.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddDeviceProfile")]
  public static extern bool IFacePaintInternal_AddDeviceProfile(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddEffect")]
  public static extern void IFacePaintInternal_AddEffect(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Two-string variant of AddEffect. Both arguments are plain strings, so swapping them compiles
  /// and only the native side notices.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddEffectWithSource")]
  public static extern void IFacePaintInternal_AddEffectWithSource(HandleRef jarg1, string jarg2, string jarg3);

  /// <summary>
  /// This internal AddMask takes two strings, while IFacePaint_AddMask takes one. They are separate
  /// native exports, not overloads of one declaration.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddMask")]
  public static extern void IFacePaintInternal_AddMask(HandleRef jarg1, string jarg2, string jarg3);

  /// <summary>
  /// These single-string loaders report success only through their bool result.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddProductDefinitions")]
  public static extern bool IFacePaintInternal_AddProductDefinitions(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddRegionAssets")]
  public static extern bool IFacePaintInternal_AddRegionAssets(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_AddTextureAssets")]
  public static extern bool IFacePaintInternal_AddTextureAssets(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_ApplyLookToModel")]
  public static extern bool IFacePaintInternal_ApplyLookToModel(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Calibrate and Track on the internal object return nothing, so the call itself reports no
  /// outcome.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_CalibrateObjectCalibrate")]
  public static extern void IFacePaintInternal_CalibrateObjectCalibrate(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_CalibrateObjectTrack")]
  public static extern void IFacePaintInternal_CalibrateObjectTrack(HandleRef jarg1);

  /// <summary>
  /// The per-node rate getters take only the handle and return a double.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetAnimationNodeFps")]
  public static extern double IFacePaintInternal_GetAnimationNodeFps(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetFaceDetectionNodeFps")]
  public static extern double IFacePaintInternal_GetFaceDetectionNodeFps(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetImageConvNodeFps")]
  public static extern double IFacePaintInternal_GetImageConvNodeFps(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetIntegralImageNodeFps")]
  public static extern double IFacePaintInternal_GetIntegralImageNodeFps(HandleRef jarg1);

  /// <summary>
  /// Two exports back one overloaded native method. The _0 form passes an extra int and the _1 form
  /// leaves it out. Callers choose the export by whether they supply that argument.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetNumStarts__SWIG_0")]
  public static extern int IFacePaintInternal_GetNumStarts__SWIG_0(HandleRef jarg1, int jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetNumStarts__SWIG_1")]
  public static extern int IFacePaintInternal_GetNumStarts__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// Read-back for SetPaintHalf below.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetPaintHalf")]
  public static extern bool IFacePaintInternal_GetPaintHalf(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetPaintingNodeFps")]
  public static extern double IFacePaintInternal_GetPaintingNodeFps(HandleRef jarg1);

  /// <summary>
  /// The mode travels as a plain int both here and in SetProcessingMode. Any enum mapping lives in
  /// the calling code, and both sides must agree on the numbering.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetProcessingMode")]
  public static extern int IFacePaintInternal_GetProcessingMode(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetTrackingNodeFps")]
  public static extern double IFacePaintInternal_GetTrackingNodeFps(HandleRef jarg1);

  /// <summary>
  /// Same _0 and _1 split as GetNumStarts: the _0 form takes an extra int and the _1 form omits it.
  /// The quality comes back as an int.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetTrackingQuality__SWIG_0")]
  public static extern int IFacePaintInternal_GetTrackingQuality__SWIG_0(HandleRef jarg1, int jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_GetTrackingQuality__SWIG_1")]
  public static extern int IFacePaintInternal_GetTrackingQuality__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// Reports the licence state as a bool and takes only the handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_IsLicensed")]
  public static extern bool IFacePaintInternal_IsLicensed(HandleRef jarg1);

  /// <summary>
  /// The Nails_ entries take one string each. ApplyLook and UpdateProductDefinitions report success
  /// as a bool, and SetAssetDir returns nothing.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_Nails_ApplyLook")]
  public static extern bool IFacePaintInternal_Nails_ApplyLook(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_Nails_SetAssetDir")]
  public static extern void IFacePaintInternal_Nails_SetAssetDir(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_Nails_UpdateProductDefinitions")]
  public static extern bool IFacePaintInternal_Nails_UpdateProductDefinitions(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Takes only the handle and returns nothing, so there is no sign here of whether anything was
  /// purged.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_PurgeTextureCache")]
  public static extern void IFacePaintInternal_PurgeTextureCache(HandleRef jarg1);

  /// <summary>
  /// Unlike every other IFacePaintInternal_ entry, this takes and returns a raw IntPtr rather than
  /// a HandleRef, so no managed wrapper is kept alive across the call. The pointer it returns is as
  /// unowned as the factory results.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SWIGUpcast")]
  public static extern IntPtr IFacePaintInternal_SWIGUpcast(IntPtr jarg1);

  /// <summary>
  /// The node toggles take a bool and return nothing. The Get...Fps entries above are the only
  /// read-back on these nodes.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetFaceDetectionEnabled")]
  public static extern void IFacePaintInternal_SetFaceDetectionEnabled(HandleRef jarg1, bool jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetImageConvNodeEnabled")]
  public static extern void IFacePaintInternal_SetImageConvNodeEnabled(HandleRef jarg1, bool jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetIntegralImageNodeEnabled")]
  public static extern void IFacePaintInternal_SetIntegralImageNodeEnabled(HandleRef jarg1, bool jarg2);

  /// <summary>
  /// With two int arguments the order must match the native declaration, because a swap still
  /// compiles. The _1 form below passes a single int.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetNumStarts__SWIG_0")]
  public static extern void IFacePaintInternal_SetNumStarts__SWIG_0(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetNumStarts__SWIG_1")]
  public static extern void IFacePaintInternal_SetNumStarts__SWIG_1(HandleRef jarg1, int jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetPaintHalf")]
  public static extern void IFacePaintInternal_SetPaintHalf(HandleRef jarg1, bool jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetPaintingNodeEnabled")]
  public static extern void IFacePaintInternal_SetPaintingNodeEnabled(HandleRef jarg1, bool jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetProcessingMode")]
  public static extern void IFacePaintInternal_SetProcessingMode(HandleRef jarg1, int jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetTrackingNodeEnabled")]
  public static extern void IFacePaintInternal_SetTrackingNodeEnabled(HandleRef jarg1, bool jarg2);

  /// <summary>
  /// Mirrors SetNumStarts: the _0 form takes two ints, and the _1 form takes one.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetTrackingQuality__SWIG_0")]
  public static extern void IFacePaintInternal_SetTrackingQuality__SWIG_0(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_SetTrackingQuality__SWIG_1")]
  public static extern void IFacePaintInternal_SetTrackingQuality__SWIG_1(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Each Start entry takes a string, and its matching Stop entry takes only the handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_StartRecordingInputImages")]
  public static extern void IFacePaintInternal_StartRecordingInputImages(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_StartRecordingOutputImages")]
  public static extern void IFacePaintInternal_StartRecordingOutputImages(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_StopRecordingInputImages")]
  public static extern void IFacePaintInternal_StopRecordingInputImages(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaintInternal_StopRecordingOutputImages")]
  public static extern void IFacePaintInternal_StopRecordingOutputImages(HandleRef jarg1);

  /// <summary>
  /// HandleRef roots the callback wrapper only until this call returns. Nothing in these
  /// declarations keeps it alive afterwards, so the managed callback object must stay referenced
  /// elsewhere while it is registered. Add, Remove and Clear entries exist for each callback kind.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddCalibrationCallback")]
  public static extern void IFacePaint_AddCalibrationCallback(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// The public engine offers three effect loaders: one string, a file string, or two strings for
  /// the WithSource form.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddEffect")]
  public static extern void IFacePaint_AddEffect(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddEffectWithFile")]
  public static extern void IFacePaint_AddEffectWithFile(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddEffectWithSource")]
  public static extern void IFacePaint_AddEffectWithSource(HandleRef jarg1, string jarg2, string jarg3);

  /// <summary>
  /// Same registration rule as AddCalibrationCallback: the passed wrapper is held only for the
  /// duration of the call.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddLoggingCallback")]
  public static extern void IFacePaint_AddLoggingCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddMask")]
  public static extern void IFacePaint_AddMask(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddOutputCallback")]
  public static extern void IFacePaint_AddOutputCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddPreprocessingCallback")]
  public static extern void IFacePaint_AddPreprocessingCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_AddTriggerFireCallback")]
  public static extern void IFacePaint_AddTriggerFireCallback(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Starts calibration and reports acceptance as a bool. IsCalibrated and IsCalibrating are the
  /// separate status queries.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_Calibrate")]
  public static extern bool IFacePaint_Calibrate(HandleRef jarg1);

  /// <summary>
  /// The Clear entries drop every callback of one kind at once and take no callback handle. The
  /// Remove entries further down drop a single callback.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ClearCalibrationCallbacks")]
  public static extern void IFacePaint_ClearCalibrationCallbacks(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ClearLoggingCallbacks")]
  public static extern void IFacePaint_ClearLoggingCallbacks(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ClearMasks")]
  public static extern void IFacePaint_ClearMasks(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ClearOutputCallbacks")]
  public static extern void IFacePaint_ClearOutputCallbacks(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ClearPreprocessingCallbacks")]
  public static extern void IFacePaint_ClearPreprocessingCallbacks(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ClearTriggerFireCallbacks")]
  public static extern void IFacePaint_ClearTriggerFireCallbacks(HandleRef jarg1);

  /// <summary>
  /// Returns a bare pointer to a frame made by the engine. IFacePaint_DestroyInputFrame releases it
  /// and needs both the engine handle and the frame handle, so the engine must still exist when its
  /// frames are destroyed.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_CreateInputFrame")]
  public static extern IntPtr IFacePaint_CreateInputFrame(HandleRef jarg1);

  /// <summary>
  /// Output-frame counterpart, released through IFacePaint_DestroyOutputFrame with the same
  /// engine-plus-frame handles.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_CreateOutputFrame")]
  public static extern IntPtr IFacePaint_CreateOutputFrame(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_DestroyInputFrame")]
  public static extern void IFacePaint_DestroyInputFrame(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_DestroyOutputFrame")]
  public static extern void IFacePaint_DestroyOutputFrame(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// For string results the marshaler copies the returned native string into a new managed string.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_GetCurrentTrackingModel")]
  public static extern string IFacePaint_GetCurrentTrackingModel(HandleRef jarg1);

  /// <summary>
  /// The getter takes only the int. SetFailureThreshold puts the float value first and the int
  /// after it, an asymmetry to keep in mind when pairing the two calls.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_GetFailureThreshold")]
  public static extern float IFacePaint_GetFailureThreshold(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Returns nothing, so the output frame passed in is the only place a result can arrive. That
  /// frame needs to come from IFacePaint_CreateOutputFrame.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_GetLatestOutput")]
  public static extern void IFacePaint_GetLatestOutput(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_GetOutputFps")]
  public static extern double IFacePaint_GetOutputFps(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_GetVersion")]
  public static extern string IFacePaint_GetVersion(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_GetVideoFps")]
  public static extern double IFacePaint_GetVideoFps(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_IsCalibrated")]
  public static extern bool IFacePaint_IsCalibrated(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_IsCalibrating")]
  public static extern bool IFacePaint_IsCalibrating(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_IsPreprocessed")]
  public static extern bool IFacePaint_IsPreprocessed(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_IsPreprocessing")]
  public static extern bool IFacePaint_IsPreprocessing(HandleRef jarg1);

  /// <summary>
  /// Takes one input frame and returns a long. No output frame is passed, so output does not come
  /// back through this call.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_Process")]
  public static extern long IFacePaint_Process(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// The arguments are the engine, then the input frame, then the output frame. Swapping the two
  /// frame handles would still compile.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ProcessAndWait")]
  public static extern void IFacePaint_ProcessAndWait(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  /// <summary>
  /// The Remove entries take a single callback handle of the same kind that was given to the
  /// matching Add entry.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_RemoveCalibrationCallback")]
  public static extern void IFacePaint_RemoveCalibrationCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_RemoveLoggingCallback")]
  public static extern void IFacePaint_RemoveLoggingCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_RemoveOutputCallback")]
  public static extern void IFacePaint_RemoveOutputCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_RemovePreprocessingCallback")]
  public static extern void IFacePaint_RemovePreprocessingCallback(HandleRef jarg1, HandleRef jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_RemoveTriggerFireCallback")]
  public static extern void IFacePaint_RemoveTriggerFireCallback(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Reports through its bool whether tracking was reset.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_ResetTracking")]
  public static extern bool IFacePaint_ResetTracking(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_SetCurrentTrackingModel")]
  public static extern void IFacePaint_SetCurrentTrackingModel(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_SetFailureThreshold")]
  public static extern void IFacePaint_SetFailureThreshold(HandleRef jarg1, float jarg2, int jarg3);

  /// <summary>
  /// These engine setters take one value each, a bool or a string, and return nothing.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_SetLoadingAssetInBackground")]
  public static extern void IFacePaint_SetLoadingAssetInBackground(HandleRef jarg1, bool jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_SetMasks")]
  public static extern void IFacePaint_SetMasks(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_SetOptimizeForLowPowerDevices")]
  public static extern void IFacePaint_SetOptimizeForLowPowerDevices(HandleRef jarg1, bool jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_SetOutputPath")]
  public static extern void IFacePaint_SetOutputPath(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Start and Stop each report through a bool and take only the engine handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_Start")]
  public static extern bool IFacePaint_Start(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IFacePaint_Stop")]
  public static extern bool IFacePaint_Stop(HandleRef jarg1);

  /// <summary>
  /// The colour format travels as an int. CanConvertColor takes the same value as ConvertColor, so
  /// callers can check a conversion before attempting it.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_CanConvertColor")]
  public static extern bool IImage_CanConvertColor(HandleRef jarg1, int jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_Clear")]
  public static extern void IImage_Clear(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_ConvertColor")]
  public static extern void IImage_ConvertColor(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Returns a raw pointer with no length attached. Nothing in this declaration ties the pointer to
  /// the image's lifetime, so it must not be read after delete_IImage runs for that image.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetBuffer")]
  public static extern IntPtr IImage_GetBuffer(HandleRef jarg1);

  /// <summary>
  /// The destination is caller-supplied memory passed as an IntPtr, with no size argument. The
  /// buffer must already be large enough for whatever native code copies into it.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetBufferCopy")]
  public static extern void IImage_GetBufferCopy(HandleRef jarg1, IntPtr jarg2);

  /// <summary>
  /// The format, origin and modifiability getters return plain ints, and any enum meaning is
  /// applied by callers.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetFormat")]
  public static extern int IImage_GetFormat(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetHeight")]
  public static extern int IImage_GetHeight(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetLength")]
  public static extern int IImage_GetLength(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetModifiability")]
  public static extern int IImage_GetModifiability(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetOrigin")]
  public static extern int IImage_GetOrigin(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_GetWidth")]
  public static extern int IImage_GetWidth(HandleRef jarg1);

  /// <summary>
  /// Emptiness comes back as a bool from the image handle alone.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_IsEmpty")]
  public static extern bool IImage_IsEmpty(HandleRef jarg1);

  /// <summary>
  /// The rotation argument is an int passed straight through.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_RotateImage")]
  public static extern void IImage_RotateImage(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Pointer plus a single int, which is the only bound passed along with the buffer. Success is
  /// reported as a bool.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_SetFromImageBuffer")]
  public static extern bool IImage_SetFromImageBuffer(HandleRef jarg1, IntPtr jarg2, int jarg3);

  /// <summary>
  /// Loads from a path string and reports success as a bool.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_SetFromImageFile")]
  public static extern bool IImage_SetFromImageFile(HandleRef jarg1, string jarg2);

  /// <summary>
  /// A pointer followed by four ints whose positions must match the native declaration exactly. All
  /// four marshal as int, so a misordering is not caught when compiling.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_SetFromRawBuffer")]
  public static extern bool IImage_SetFromRawBuffer(HandleRef jarg1, IntPtr jarg2, int jarg3, int jarg4, int jarg5, int jarg6);

  /// <summary>
  /// Write side of GetModifiability, using the same int encoding.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IImage_SetModifiability")]
  public static extern void IImage_SetModifiability(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Both input-frame accessors return bare image pointers, and these declarations attach no
  /// destroy call to them.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IInputFrameFacePaint_BackgroundImage")]
  public static extern IntPtr IInputFrameFacePaint_BackgroundImage(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IInputFrameFacePaint_SourceImage")]
  public static extern IntPtr IInputFrameFacePaint_SourceImage(HandleRef jarg1);

  /// <summary>
  /// The three logging entries call the callback's own methods with a single message string each.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_ILoggingCallback_LogError")]
  public static extern void ILoggingCallback_LogError(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_ILoggingCallback_LogInfo")]
  public static extern void ILoggingCallback_LogInfo(HandleRef jarg1, string jarg2);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_ILoggingCallback_LogWarning")]
  public static extern void ILoggingCallback_LogWarning(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Installs three delegates, matched by position to the logging notifications. The same rule
  /// applies as for calibration: the delegates must stay alive as long as native code may call
  /// them.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_ILoggingCallback_director_connect")]
  public static extern void ILoggingCallback_director_connect(HandleRef jarg1, ILoggingCallback.SwigDelegateILoggingCallback_0 jarg2, ILoggingCallback.SwigDelegateILoggingCallback_1 jarg3, ILoggingCallback.SwigDelegateILoggingCallback_2 jarg4);

  /// <summary>
  /// Takes only the callback handle, with no frame argument.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputCallback_OnFrameAvailable")]
  public static extern void IOutputCallback_OnFrameAvailable(HandleRef jarg1);

  /// <summary>
  /// Installs the single delegate behind the frame-available notification, and it must stay
  /// referenced for as long as the callback can fire.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputCallback_director_connect")]
  public static extern void IOutputCallback_director_connect(HandleRef jarg1, IOutputCallback.SwigDelegateIOutputCallback_0 jarg2);

  /// <summary>
  /// Success comes back as a bool. The pointer getters that follow return bare IntPtrs for the face
  /// box, points and images.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_FacePaintSucceeded")]
  public static extern bool IOutputFrameFacePaint_FacePaintSucceeded(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetFaceBox")]
  public static extern IntPtr IOutputFrameFacePaint_GetFaceBox(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetFacePaintImage")]
  public static extern IntPtr IOutputFrameFacePaint_GetFacePaintImage(HandleRef jarg1);

  /// <summary>
  /// The image number comes back as an int.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetImageNumber")]
  public static extern int IOutputFrameFacePaint_GetImageNumber(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetPoints")]
  public static extern IntPtr IOutputFrameFacePaint_GetPoints(HandleRef jarg1);

  /// <summary>
  /// Processing time and timestamp come back as long, and these declarations fix no unit for
  /// either.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetProcessingTime")]
  public static extern long IOutputFrameFacePaint_GetProcessingTime(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetSourceImage")]
  public static extern IntPtr IOutputFrameFacePaint_GetSourceImage(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IOutputFrameFacePaint_GetTimeStamp")]
  public static extern long IOutputFrameFacePaint_GetTimeStamp(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPointList_GetCount")]
  public static extern int IPointList_GetCount(HandleRef jarg1);

  /// <summary>
  /// The index is passed straight through with no bounds check at this layer. Callers keep it
  /// within the count reported by IPointList_GetCount.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPointList_GetPoint")]
  public static extern IntPtr IPointList_GetPoint(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Each coordinate is read with a separate native call and comes back as a float.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPoint_GetValueX")]
  public static extern float IPoint_GetValueX(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPoint_GetValueY")]
  public static extern float IPoint_GetValueY(HandleRef jarg1);

  /// <summary>
  /// The preprocessing notifications carry only the callback handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPreprocessingCallback_OnPreprocessingFinished")]
  public static extern void IPreprocessingCallback_OnPreprocessingFinished(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPreprocessingCallback_OnPreprocessingStarted")]
  public static extern void IPreprocessingCallback_OnPreprocessingStarted(HandleRef jarg1);

  /// <summary>
  /// Installs two delegates, matched by position to the preprocessing notifications, with the same
  /// lifetime rule as the other director connections.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IPreprocessingCallback_director_connect")]
  public static extern void IPreprocessingCallback_director_connect(HandleRef jarg1, IPreprocessingCallback.SwigDelegateIPreprocessingCallback_0 jarg2, IPreprocessingCallback.SwigDelegateIPreprocessingCallback_1 jarg3);

  /// <summary>
  /// The rectangle comes back as four floats for left, top, width and height rather than as corner
  /// coordinates, so callers compute the right edge as left plus width.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_IRect_GetValueHeight")]
  public static extern float IRect_GetValueHeight(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IRect_GetValueLeft")]
  public static extern float IRect_GetValueLeft(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IRect_GetValueTop")]
  public static extern float IRect_GetValueTop(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_IRect_GetValueWidth")]
  public static extern float IRect_GetValueWidth(HandleRef jarg1);

  /// <summary>
  /// Fires the trigger callback with one string argument.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_ITriggerFireCallback_OnTriggerFired")]
  public static extern void ITriggerFireCallback_OnTriggerFired(HandleRef jarg1, string jarg2);

  /// <summary>
  /// Installs the single delegate behind the trigger notification, and it must stay alive for as
  /// long as the callback is registered.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_ITriggerFireCallback_director_connect")]
  public static extern void ITriggerFireCallback_director_connect(HandleRef jarg1, ITriggerFireCallback.SwigDelegateITriggerFireCallback_0 jarg2);

  /// <summary>
  /// Each delete_ entry frees one native object of its type through its HandleRef. It must run at
  /// most once per pointer, and the handle must not be used afterwards.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_ICalibrationCallback")]
  public static extern void delete_ICalibrationCallback(HandleRef jarg1);

  /// <summary>
  /// This is a separate export from DestroyFacePaint, although both take an engine handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IFacePaint")]
  public static extern void delete_IFacePaint(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IFacePaintInternal")]
  public static extern void delete_IFacePaintInternal(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IImage")]
  public static extern void delete_IImage(HandleRef jarg1);

  /// <summary>
  /// Separate from IFacePaint_DestroyInputFrame, which also takes the engine handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IInputFrameFacePaint")]
  public static extern void delete_IInputFrameFacePaint(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_ILoggingCallback")]
  public static extern void delete_ILoggingCallback(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IOutputCallback")]
  public static extern void delete_IOutputCallback(HandleRef jarg1);

  /// <summary>
  /// Separate from IFacePaint_DestroyOutputFrame, which also takes the engine handle.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IOutputFrameFacePaint")]
  public static extern void delete_IOutputFrameFacePaint(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IPoint")]
  public static extern void delete_IPoint(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IPointList")]
  public static extern void delete_IPointList(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IPreprocessingCallback")]
  public static extern void delete_IPreprocessingCallback(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_IRect")]
  public static extern void delete_IRect(HandleRef jarg1);

  [DllImport("FacePaintSDK", EntryPoint="CSharp_delete_ITriggerFireCallback")]
  public static extern void delete_ITriggerFireCallback(HandleRef jarg1);

  /// <summary>
  /// The new_ entries take no arguments and return a bare pointer to a fresh native callback
  /// object. The director_connect, Add, Remove and delete_ entries for that callback kind operate
  /// on that same object.
  /// </summary>
  [DllImport("FacePaintSDK", EntryPoint="CSharp_new_ICalibrationCallback")]
  public static extern IntPtr new_ICalibrationCallback();

  [DllImport("FacePaintSDK", EntryPoint="CSharp_new_ILoggingCallback")]
  public static extern IntPtr new_ILoggingCallback();

  [DllImport("FacePaintSDK", EntryPoint="CSharp_new_IOutputCallback")]
  public static extern IntPtr new_IOutputCallback();

  [DllImport("FacePaintSDK", EntryPoint="CSharp_new_IPreprocessingCallback")]
  public static extern IntPtr new_IPreprocessingCallback();

  [DllImport("FacePaintSDK", EntryPoint="CSharp_new_ITriggerFireCallback")]
  public static extern IntPtr new_ITriggerFireCallback();

}

}
