/*
 * Wraps one native face-paint object behind a HandleRef, and every method forwards that handle to
 * its matching FacePaintSDKPINVOKE entry. Frames come from CreateInputFrame and CreateOutputFrame
 * as wrappers that do not own their native objects, so they are released through DestroyInputFrame
 * and DestroyOutputFrame rather than Dispose. Callback, frame and image arguments are reduced to
 * native handles through each type's getCPtr, and null becomes a zero handle. Dispose deletes the
 * native object only when this wrapper owns it, and the finalizer calls Dispose for any wrapper
 * that was never disposed.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

public class IFacePaint : IDisposable {
  /// <summary>
  /// True when this wrapper must delete the native object. Dispose clears it before deleting, so a
  /// later call cannot delete the object a second time.
  /// </summary>
  protected bool swigCMemOwn;
  /// <summary>
  /// Pairs the native pointer with this wrapper, which keeps the wrapper reachable for the length
  /// of each native call. It becomes a zero handle after Dispose.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The only constructor here. Instances are built from native pointers, and cMemoryOwn decides
  /// whether Dispose frees them.
  /// </summary>
  internal IFacePaint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets other wrappers pass this object to native code. A null argument becomes a zero handle, so
  /// optional parameters reach native code as a null pointer.
  /// </summary>
  internal static HandleRef getCPtr(IFacePaint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Covers wrappers that were never disposed. Dispose then runs on the finalizer thread.
  /// </summary>
  ~IFacePaint() {
    Dispose();
  }

  /// <summary>
  /// The lock serializes this method with the finalizer and with other threads. A second call finds
  /// a zero handle and skips the delete. Derived wrappers override this method and call it last.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IFacePaint(swigCPtr);
        }
        // The handle is cleared whether or not the object was owned. Methods called later pass
        // this zero handle on unchanged.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Only the native handle is passed, and this wrapper keeps no reference to value. The managed
  /// callback object therefore stays alive only as long as the caller holds it, and its own
  /// finalizer can delete its native object.
  /// </summary>
  public virtual void AddLoggingCallback(ILoggingCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_AddLoggingCallback(swigCPtr, ILoggingCallback.getCPtr(value));
  }

  public virtual void RemoveLoggingCallback(ILoggingCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_RemoveLoggingCallback(swigCPtr, ILoggingCallback.getCPtr(value));
  }

  public virtual void ClearLoggingCallbacks() {
    FacePaintSDKPINVOKE.IFacePaint_ClearLoggingCallbacks(swigCPtr);
  }

  public virtual void AddOutputCallback(IOutputCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_AddOutputCallback(swigCPtr, IOutputCallback.getCPtr(value));
  }

  public virtual void RemoveOutputCallback(IOutputCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_RemoveOutputCallback(swigCPtr, IOutputCallback.getCPtr(value));
  }

  public virtual void ClearOutputCallbacks() {
    FacePaintSDKPINVOKE.IFacePaint_ClearOutputCallbacks(swigCPtr);
  }

  /// <summary>
  /// Works the same way as the logging pair above. Add, Remove and Clear each exist for the output,
  /// calibration, preprocessing and trigger-fire callback types.
  /// </summary>
  public virtual void AddCalibrationCallback(ICalibrationCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_AddCalibrationCallback(swigCPtr, ICalibrationCallback.getCPtr(value));
  }

  public virtual void RemoveCalibrationCallback(ICalibrationCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_RemoveCalibrationCallback(swigCPtr, ICalibrationCallback.getCPtr(value));
  }

  public virtual void ClearCalibrationCallbacks() {
    FacePaintSDKPINVOKE.IFacePaint_ClearCalibrationCallbacks(swigCPtr);
  }

  public virtual void AddPreprocessingCallback(IPreprocessingCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_AddPreprocessingCallback(swigCPtr, IPreprocessingCallback.getCPtr(value));
  }

  public virtual void RemovePreprocessingCallback(IPreprocessingCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_RemovePreprocessingCallback(swigCPtr, IPreprocessingCallback.getCPtr(value));
  }

  public virtual void ClearPreprocessingCallbacks() {
    FacePaintSDKPINVOKE.IFacePaint_ClearPreprocessingCallbacks(swigCPtr);
  }

  public virtual void AddTriggerFireCallback(ITriggerFireCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_AddTriggerFireCallback(swigCPtr, ITriggerFireCallback.getCPtr(value));
  }

  public virtual void RemoveTriggerFireCallback(ITriggerFireCallback value) {
    FacePaintSDKPINVOKE.IFacePaint_RemoveTriggerFireCallback(swigCPtr, ITriggerFireCallback.getCPtr(value));
  }

  public virtual void ClearTriggerFireCallbacks() {
    FacePaintSDKPINVOKE.IFacePaint_ClearTriggerFireCallbacks(swigCPtr);
  }

  /// <summary>
  /// A zero pointer from native code becomes null. The wrapper is built with cMemoryOwn false, so
  /// disposing it never frees the frame; DestroyInputFrame must be called instead.
  /// </summary>
  public virtual IInputFrameFacePaint CreateInputFrame() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IFacePaint_CreateInputFrame(swigCPtr);
    IInputFrameFacePaint ret = (cPtr == IntPtr.Zero) ? null : new IInputFrameFacePaint(cPtr, false);
    return ret;
  }

  /// <summary>
  /// The wrapper passed in keeps its old pointer after this call, so it must not be used again.
  /// </summary>
  public virtual void DestroyInputFrame(IInputFrameFacePaint inputFrame) {
    FacePaintSDKPINVOKE.IFacePaint_DestroyInputFrame(swigCPtr, IInputFrameFacePaint.getCPtr(inputFrame));
  }

  /// <summary>
  /// Same ownership rule as CreateInputFrame: the native frame is released through
  /// DestroyOutputFrame, not through Dispose.
  /// </summary>
  public virtual IOutputFrameFacePaint CreateOutputFrame() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IFacePaint_CreateOutputFrame(swigCPtr);
    IOutputFrameFacePaint ret = (cPtr == IntPtr.Zero) ? null : new IOutputFrameFacePaint(cPtr, false);
    return ret;
  }

  public virtual void DestroyOutputFrame(IOutputFrameFacePaint outputFrame) {
    FacePaintSDKPINVOKE.IFacePaint_DestroyOutputFrame(swigCPtr, IOutputFrameFacePaint.getCPtr(outputFrame));
  }

  /// <summary>
  /// The file path crosses as a string and is marshalled by the PInvoke declarations.
  /// </summary>
  public virtual void SetCurrentTrackingModel(string trackingModelFile) {
    FacePaintSDKPINVOKE.IFacePaint_SetCurrentTrackingModel(swigCPtr, trackingModelFile);
  }

  public virtual string GetCurrentTrackingModel() {
    string ret = FacePaintSDKPINVOKE.IFacePaint_GetCurrentTrackingModel(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Takes one mask path. SetMasks takes several paths packed into a single JSON string, and
  /// ClearMasks removes them.
  /// </summary>
  public virtual void AddMask(string maskFilePath) {
    FacePaintSDKPINVOKE.IFacePaint_AddMask(swigCPtr, maskFilePath);
  }

  public virtual void SetMasks(string maskFilePathsJsonString) {
    FacePaintSDKPINVOKE.IFacePaint_SetMasks(swigCPtr, maskFilePathsJsonString);
  }

  public virtual void SetOutputPath(string outputPath) {
    FacePaintSDKPINVOKE.IFacePaint_SetOutputPath(swigCPtr, outputPath);
  }

  public virtual void SetLoadingAssetInBackground(bool backgroundLoading) {
    FacePaintSDKPINVOKE.IFacePaint_SetLoadingAssetInBackground(swigCPtr, backgroundLoading);
  }

  public virtual void ClearMasks() {
    FacePaintSDKPINVOKE.IFacePaint_ClearMasks(swigCPtr);
  }

  /// <summary>
  /// The threshold is stored per index, and GetFailureThreshold reads it back with the same index.
  /// </summary>
  public virtual void SetFailureThreshold(float value, int index) {
    FacePaintSDKPINVOKE.IFacePaint_SetFailureThreshold(swigCPtr, value, index);
  }

  public virtual float GetFailureThreshold(int index) {
    float ret = FacePaintSDKPINVOKE.IFacePaint_GetFailureThreshold(swigCPtr, index);
    return ret;
  }

  public virtual void SetOptimizeForLowPowerDevices(bool optimize) {
    FacePaintSDKPINVOKE.IFacePaint_SetOptimizeForLowPowerDevices(swigCPtr, optimize);
  }

  /// <summary>
  /// Start, Stop, ResetTracking and Calibrate return the native result as a bool.
  /// </summary>
  public virtual bool Start() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_Start(swigCPtr);
    return ret;
  }

  public virtual bool Stop() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_Stop(swigCPtr);
    return ret;
  }

  public virtual bool ResetTracking() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_ResetTracking(swigCPtr);
    return ret;
  }

  public virtual bool Calibrate() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_Calibrate(swigCPtr);
    return ret;
  }

  public virtual bool IsCalibrating() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_IsCalibrating(swigCPtr);
    return ret;
  }

  public virtual bool IsCalibrated() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_IsCalibrated(swigCPtr);
    return ret;
  }

  public virtual bool IsPreprocessing() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_IsPreprocessing(swigCPtr);
    return ret;
  }

  public virtual bool IsPreprocessed() {
    bool ret = FacePaintSDKPINVOKE.IFacePaint_IsPreprocessed(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Returns the native long result directly. ProcessAndWait instead fills a caller-supplied output
  /// frame, and GetLatestOutput fills one without taking an input.
  /// </summary>
  public virtual long Process(IInputFrameFacePaint inputFrame) {
    long ret = FacePaintSDKPINVOKE.IFacePaint_Process(swigCPtr, IInputFrameFacePaint.getCPtr(inputFrame));
    return ret;
  }

  public virtual void ProcessAndWait(IInputFrameFacePaint inputFrame, IOutputFrameFacePaint outputFrame) {
    FacePaintSDKPINVOKE.IFacePaint_ProcessAndWait(swigCPtr, IInputFrameFacePaint.getCPtr(inputFrame), IOutputFrameFacePaint.getCPtr(outputFrame));
  }

  public virtual void GetLatestOutput(IOutputFrameFacePaint outputFrame) {
    FacePaintSDKPINVOKE.IFacePaint_GetLatestOutput(swigCPtr, IOutputFrameFacePaint.getCPtr(outputFrame));
  }

  /// <summary>
  /// GetVideoFps and GetOutputFps return two separate native rate values.
  /// </summary>
  public virtual double GetVideoFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaint_GetVideoFps(swigCPtr);
    return ret;
  }
  public virtual double GetOutputFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaint_GetOutputFps(swigCPtr);
    return ret;
  }

  public virtual string GetVersion() {
    string ret = FacePaintSDKPINVOKE.IFacePaint_GetVersion(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Effects can be added in three ways: by name, from vertex and fragment shader source, or from a
  /// shader file. The first two are overridden in IFacePaintInternal.
  /// </summary>
  public virtual void AddEffect(string effectName) {
    FacePaintSDKPINVOKE.IFacePaint_AddEffect(swigCPtr, effectName);
  }

  public virtual void AddEffectWithSource(string vertexShader, string fragmentShader) {
    FacePaintSDKPINVOKE.IFacePaint_AddEffectWithSource(swigCPtr, vertexShader, fragmentShader);
  }

  public virtual void AddEffectWithFile(string shaderFilePath) {
    FacePaintSDKPINVOKE.IFacePaint_AddEffectWithFile(swigCPtr, shaderFilePath);
  }

}

}
