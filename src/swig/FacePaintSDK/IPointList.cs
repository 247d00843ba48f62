/*
 * Gives indexed access to a frame's native point list: GetCount gives the size and GetPoint wraps
 * one entry.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps the tracking points of an output frame.
/// </summary>
public class IPointList : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  internal IPointList(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IPointList obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IPointList() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IPointList(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual int GetCount() {
    // Read the count once before a loop, since each call is a native call.
    int ret = FacePaintSDKPINVOKE.IPointList_GetCount(swigCPtr);
    return ret;
  }

  public virtual IPoint GetPoint(int index) {
    // This side does not check the index before passing it to native code. Iterate from 0 to
    // GetCount() - 1; for a count of 68, that is indices 0 to 67. A zero pointer gives null.
    IntPtr cPtr = FacePaintSDKPINVOKE.IPointList_GetPoint(swigCPtr, index);
    IPoint ret = (cPtr == IntPtr.Zero) ? null : new IPoint(cPtr, false);
    return ret;
  }

}

}
