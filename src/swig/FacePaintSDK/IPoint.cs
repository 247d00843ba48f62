/*
 * Reads the two float coordinates of a tracking point from its native object, with one native call
 * per getter.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps one tracking point, in image coordinates.
/// </summary>
public class IPoint : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  /// <summary>
  /// IPointList.GetPoint builds these wrappers with cMemoryOwn false, so disposing one leaves the
  /// native point in place.
  /// </summary>
  internal IPoint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IPoint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IPoint() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IPoint(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual float GetValueX() {
    // Each call crosses into native code again, so read X and Y once per point when looping over
    // many points.
    float ret = FacePaintSDKPINVOKE.IPoint_GetValueX(swigCPtr);
    return ret;
  }

  public virtual float GetValueY() {
    float ret = FacePaintSDKPINVOKE.IPoint_GetValueY(swigCPtr);
    return ret;
  }

}

}
