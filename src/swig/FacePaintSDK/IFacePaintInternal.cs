/*
 * Extends the face-paint wrapper with tuning and diagnostics: processing mode, tracking quality,
 * start counts, per-stage frame rates and enable switches, asset and product-definition loading,
 * image recording, and nail-look calls. It keeps its own handle to the derived native object and
 * hands an upcast pointer to the base class. Derived methods use the derived handle, while
 * inherited methods use the base handle. Dispose frees the native object through the derived
 * delete entry first, then runs the base Dispose to clear the base handle.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

public class IFacePaintInternal : IFacePaint {
  /// <summary>
  /// This is a separate field from the private handle in IFacePaint. It holds the pointer as
  /// received, not the upcast one.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// IFacePaintInternal_SWIGUpcast converts the pointer before the base constructor stores it, so
  /// base methods receive a pointer of the base type.
  /// </summary>
  internal IFacePaintInternal(IntPtr cPtr, bool cMemoryOwn) : base(FacePaintSDKPINVOKE.IFacePaintInternal_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IFacePaintInternal obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IFacePaintInternal() {
    Dispose();
  }

  /// <summary>
  /// Trace for an owned wrapper: the derived delete runs, swigCMemOwn becomes false, and the local
  /// handle is zeroed. base.Dispose then sees a nonzero base handle but a false flag, so it only
  /// zeroes that handle and never deletes a second time.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IFacePaintInternal(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public virtual bool IsLicensed() {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_IsLicensed(swigCPtr);
    return ret;
  }

  public virtual void CalibrateObjectTrack() {
    FacePaintSDKPINVOKE.IFacePaintInternal_CalibrateObjectTrack(swigCPtr);
  }

  public virtual void CalibrateObjectCalibrate() {
    FacePaintSDKPINVOKE.IFacePaintInternal_CalibrateObjectCalibrate(swigCPtr);
  }

  /// <summary>
  /// The native int is cast straight to the enum. C# does not check the cast, so a value other than
  /// 0 or 1 yields an unnamed ProcessingMode.
  /// </summary>
  public virtual IFacePaintInternal.ProcessingMode GetProcessingMode() {
    IFacePaintInternal.ProcessingMode ret = (IFacePaintInternal.ProcessingMode)FacePaintSDKPINVOKE.IFacePaintInternal_GetProcessingMode(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The enum crosses as its ordinal: RealTime is 0 and Offline is 1.
  /// </summary>
  public virtual void SetProcessingMode(IFacePaintInternal.ProcessingMode processingMode) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetProcessingMode(swigCPtr, (int)processingMode);
  }

  /// <summary>
  /// Each overload pair maps to its own native entry: __SWIG_0 takes an index and __SWIG_1 does
  /// not.
  /// </summary>
  public virtual void SetTrackingQuality(int value, int index) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetTrackingQuality__SWIG_0(swigCPtr, value, index);
  }

  public virtual void SetTrackingQuality(int value) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetTrackingQuality__SWIG_1(swigCPtr, value);
  }

  public virtual int GetTrackingQuality(int index) {
    int ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetTrackingQuality__SWIG_0(swigCPtr, index);
    return ret;
  }

  public virtual int GetTrackingQuality() {
    int ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetTrackingQuality__SWIG_1(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Follows the same overload scheme as SetTrackingQuality, with and without an index.
  /// </summary>
  public virtual void SetNumStarts(int value, int index) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetNumStarts__SWIG_0(swigCPtr, value, index);
  }

  public virtual void SetNumStarts(int value) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetNumStarts__SWIG_1(swigCPtr, value);
  }

  public virtual int GetNumStarts(int index) {
    int ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetNumStarts__SWIG_0(swigCPtr, index);
    return ret;
  }

  public virtual int GetNumStarts() {
    int ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetNumStarts__SWIG_1(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Each getter returns the native rate for one processing stage, and a matching Set...Enabled
  /// method toggles that stage.
  /// </summary>
  public virtual double GetFaceDetectionNodeFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetFaceDetectionNodeFps(swigCPtr);
    return ret;
  }

  public virtual double GetImageConvNodeFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetImageConvNodeFps(swigCPtr);
    return ret;
  }

  public virtual double GetIntegralImageNodeFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetIntegralImageNodeFps(swigCPtr);
    return ret;
  }

  public virtual double GetTrackingNodeFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetTrackingNodeFps(swigCPtr);
    return ret;
  }

  public virtual double GetAnimationNodeFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetAnimationNodeFps(swigCPtr);
    return ret;
  }

  public virtual void SetFaceDetectionEnabled(bool enabled) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetFaceDetectionEnabled(swigCPtr, enabled);
  }

  public virtual void SetImageConvNodeEnabled(bool enabled) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetImageConvNodeEnabled(swigCPtr, enabled);
  }

  public virtual void SetIntegralImageNodeEnabled(bool enabled) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetIntegralImageNodeEnabled(swigCPtr, enabled);
  }

  public virtual void SetTrackingNodeEnabled(bool enabled) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetTrackingNodeEnabled(swigCPtr, enabled);
  }

  public virtual double GetPaintingNodeFps() {
    double ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetPaintingNodeFps(swigCPtr);
    return ret;
  }

  public virtual void SetPaintingNodeEnabled(bool enabled) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetPaintingNodeEnabled(swigCPtr, enabled);
  }

  /// <summary>
  /// Routes to the derived native entry, so the call reaches it even when made through an
  /// IFacePaint reference. AddEffectWithFile is not overridden and keeps the base entry.
  /// </summary>
  public override void AddEffect(string effectName) {
    FacePaintSDKPINVOKE.IFacePaintInternal_AddEffect(swigCPtr, effectName);
  }

  public override void AddEffectWithSource(string vertexShader, string fragmentShader) {
    FacePaintSDKPINVOKE.IFacePaintInternal_AddEffectWithSource(swigCPtr, vertexShader, fragmentShader);
  }

  /// <summary>
  /// This is a new overload, not an override. The inherited single-path AddMask still calls the
  /// base entry.
  /// </summary>
  public virtual void AddMask(string name, string path) {
    FacePaintSDKPINVOKE.IFacePaintInternal_AddMask(swigCPtr, name, path);
  }

  public virtual bool GetPaintHalf() {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_GetPaintHalf(swigCPtr);
    return ret;
  }

  public virtual void SetPaintHalf(bool paintHalf) {
    FacePaintSDKPINVOKE.IFacePaintInternal_SetPaintHalf(swigCPtr, paintHalf);
  }

  /// <summary>
  /// Takes definitions as a JSON string, and the native bool result is returned unchanged. The
  /// folder loaders below return their result the same way.
  /// </summary>
  public virtual bool AddProductDefinitions(string jsonString) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_AddProductDefinitions(swigCPtr, jsonString);
    return ret;
  }

  public virtual bool AddRegionAssets(string makeupRegionFolder) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_AddRegionAssets(swigCPtr, makeupRegionFolder);
    return ret;
  }

  public virtual bool AddDeviceProfile(string deviceProfileFolder) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_AddDeviceProfile(swigCPtr, deviceProfileFolder);
    return ret;
  }

  public virtual bool AddTextureAssets(string makeupTextureFolder) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_AddTextureAssets(swigCPtr, makeupTextureFolder);
    return ret;
  }

  public virtual bool ApplyLookToModel(string jsonString) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_ApplyLookToModel(swigCPtr, jsonString);
    return ret;
  }

  public virtual void PurgeTextureCache() {
    FacePaintSDKPINVOKE.IFacePaintInternal_PurgeTextureCache(swigCPtr);
  }

  /// <summary>
  /// Start and stop calls for input-image and output-image recording form separate pairs, each
  /// taking its own directory.
  /// </summary>
  public virtual void StartRecordingInputImages(string recordingDirectory) {
    FacePaintSDKPINVOKE.IFacePaintInternal_StartRecordingInputImages(swigCPtr, recordingDirectory);
  }

  public virtual void StopRecordingInputImages() {
    FacePaintSDKPINVOKE.IFacePaintInternal_StopRecordingInputImages(swigCPtr);
  }

  public virtual void StartRecordingOutputImages(string recordingDirectory) {
    FacePaintSDKPINVOKE.IFacePaintInternal_StartRecordingOutputImages(swigCPtr, recordingDirectory);
  }

  public virtual void StopRecordingOutputImages() {
    FacePaintSDKPINVOKE.IFacePaintInternal_StopRecordingOutputImages(swigCPtr);
  }

  /// <summary>
  /// The Nails_ calls take JSON strings or an asset directory and use their own native entries.
  /// </summary>
  public virtual bool Nails_ApplyLook(string jsonString) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_Nails_ApplyLook(swigCPtr, jsonString);
    return ret;
  }

  public virtual bool Nails_UpdateProductDefinitions(string jsonString) {
    bool ret = FacePaintSDKPINVOKE.IFacePaintInternal_Nails_UpdateProductDefinitions(swigCPtr, jsonString);
    return ret;
  }

  public virtual void Nails_SetAssetDir(string assetDir) {
    FacePaintSDKPINVOKE.IFacePaintInternal_Nails_SetAssetDir(swigCPtr, assetDir);
  }

  public enum ProcessingMode {
    RealTime,
    Offline
  }

}

}
