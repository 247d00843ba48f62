/*
 * Reads the results of one processed frame from native code: the success flag, the source and
 * painted images, the timestamp, the image number, the tracking points, the face box and the
 * processing time. Each getter passes the frame's handle to its native function. Object results
 * come back as a fresh wrapper around the returned pointer.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native output frame; frames from CreateOutputFrame are non-owning, and the images,
/// points and face box it returns belong to the frame.
/// </summary>
public class IOutputFrameFacePaint : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  /// <summary>
  /// This is the only constructor. With cMemoryOwn false, Dispose just clears the handle and never
  /// deletes the native frame.
  /// </summary>
  internal IOutputFrameFacePaint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IOutputFrameFacePaint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IOutputFrameFacePaint() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IOutputFrameFacePaint(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual bool FacePaintSucceeded() {
    bool ret = FacePaintSDKPINVOKE.IOutputFrameFacePaint_FacePaintSucceeded(swigCPtr);
    return ret;
  }

  public virtual IImage GetSourceImage() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetSourceImage(swigCPtr);
    // A zero pointer gives null, so check the result before use. Otherwise the result is a new
    // wrapper built with false, whose Dispose never frees the image. Two calls give two distinct
    // wrapper objects, so compare images by their values, not by reference.
    IImage ret = (cPtr == IntPtr.Zero) ? null : new IImage(cPtr, false);
    return ret;
  }

  public virtual IImage GetFacePaintImage() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetFacePaintImage(swigCPtr);
    IImage ret = (cPtr == IntPtr.Zero) ? null : new IImage(cPtr, false);
    return ret;
  }

  public virtual long GetTimeStamp() {
    long ret = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetTimeStamp(swigCPtr);
    return ret;
  }

  public virtual int GetImageNumber() {
    int ret = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetImageNumber(swigCPtr);
    return ret;
  }

  public virtual IPointList GetPoints() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetPoints(swigCPtr);
    // The same rule as for the images applies: null on a zero pointer, otherwise a new wrapper
    // that does not own the point list.
    IPointList ret = (cPtr == IntPtr.Zero) ? null : new IPointList(cPtr, false);
    return ret;
  }

  public virtual IRect GetFaceBox() {
    IntPtr cPtr = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetFaceBox(swigCPtr);
    IRect ret = (cPtr == IntPtr.Zero) ? null : new IRect(cPtr, false);
    return ret;
  }

  public virtual long GetProcessingTime() {
    long ret = FacePaintSDKPINVOKE.IOutputFrameFacePaint_GetProcessingTime(swigCPtr);
    return ret;
  }

}

}
