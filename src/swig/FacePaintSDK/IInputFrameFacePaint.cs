/*
 * Wraps a native input frame that exposes two images, a source image and a background image. Each
 * accessor returns a new non-owning IImage wrapper, or null when native code returns a zero
 * pointer. Frames themselves come from IFacePaint.CreateInputFrame and are released through
 * DestroyInputFrame.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

public class IInputFrameFacePaint : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  internal IInputFrameFacePaint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IInputFrameFacePaint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IInputFrameFacePaint() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IInputFrameFacePaint(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Each call creates a fresh IImage wrapper with cMemoryOwn false, so disposing it leaves the
  /// native image alone.
  /// </summary>
  public virtual IImage SourceImage() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IInputFrameFacePaint_SourceImage(swigCPtr);
    IImage ret = (cPtr == IntPtr.Zero) ? null : new IImage(cPtr, false);
    return ret;
  }

  public virtual IImage BackgroundImage() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IInputFrameFacePaint_BackgroundImage(swigCPtr);
    IImage ret = (cPtr == IntPtr.Zero) ? null : new IImage(cPtr, false);
    return ret;
  }
}

}
