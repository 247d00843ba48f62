/*
 * Reads a face box from its native object as left, top, width and height floats, with one native
 * call per getter.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps the face box of an output frame, in image coordinates.
/// </summary>
public class IRect : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  /// <summary>
  /// IOutputFrameFacePaint.GetFaceBox builds these wrappers with cMemoryOwn false, so Dispose only
  /// clears the handle and never deletes the box.
  /// </summary>
  internal IRect(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IRect obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IRect() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IRect(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual float GetValueLeft() {
    float ret = FacePaintSDKPINVOKE.IRect_GetValueLeft(swigCPtr);
    return ret;
  }

  public virtual float GetValueTop() {
    float ret = FacePaintSDKPINVOKE.IRect_GetValueTop(swigCPtr);
    return ret;
  }

  public virtual float GetValueWidth() {
    // The right and bottom edges are derived from these values: a left of 10 and a width of 50 put
    // the right edge at 60.
    float ret = FacePaintSDKPINVOKE.IRect_GetValueWidth(swigCPtr);
    return ret;
  }

  public virtual float GetValueHeight() {
    float ret = FacePaintSDKPINVOKE.IRect_GetValueHeight(swigCPtr);
    return ret;
  }

}

}
