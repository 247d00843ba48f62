/*
 * Wraps a native image. It can be filled from an image file, an encoded buffer, or a raw pixel
 * buffer described by format, size and origin, and it can then be queried, rotated or
 * color-converted. Each enum crosses to native code as its declaration ordinal, so reordering enum
 * members changes the values native code receives. Ownership follows cMemoryOwn as in the other
 * wrappers. Images handed out by IInputFrameFacePaint are built non-owning, so disposing them
 * never frees the native image.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

public class IImage : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  internal IImage(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IImage obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IImage() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IImage(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual bool SetFromImageFile(string file) {
    bool ret = FacePaintSDKPINVOKE.IImage_SetFromImageFile(swigCPtr, file);
    return ret;
  }

  /// <summary>
  /// Only the pointer and the byte length are passed; the caller owns the memory behind imageData.
  /// </summary>
  public virtual bool SetFromImageBuffer(IntPtr imageData, int length) {
    bool ret = FacePaintSDKPINVOKE.IImage_SetFromImageBuffer(swigCPtr, imageData, length);
    return ret;
  }

  /// <summary>
  /// No byte length is passed here, only width, height and format. Enums become ordinals, for
  /// example RGB888 becomes 3 and BottomLeft becomes 1.
  /// </summary>
  public virtual bool SetFromRawBuffer(IntPtr rawImageData, IImage.Format format, int width, int height, IImage.Origin origin) {
    bool ret = FacePaintSDKPINVOKE.IImage_SetFromRawBuffer(swigCPtr, rawImageData, (int)format, width, height, (int)origin);
    return ret;
  }

  public virtual void Clear() {
    FacePaintSDKPINVOKE.IImage_Clear(swigCPtr);
  }

  public virtual int GetLength() {
    int ret = FacePaintSDKPINVOKE.IImage_GetLength(swigCPtr);
    return ret;
  }

  public virtual IImage.Format GetFormat() {
    IImage.Format ret = (IImage.Format)FacePaintSDKPINVOKE.IImage_GetFormat(swigCPtr);
    return ret;
  }

  public virtual int GetWidth() {
    int ret = FacePaintSDKPINVOKE.IImage_GetWidth(swigCPtr);
    return ret;
  }

  public virtual int GetHeight() {
    int ret = FacePaintSDKPINVOKE.IImage_GetHeight(swigCPtr);
    return ret;
  }

  public virtual IImage.Origin GetOrigin() {
    IImage.Origin ret = (IImage.Origin)FacePaintSDKPINVOKE.IImage_GetOrigin(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Returns the native pointer as is. GetBufferCopy instead writes into memory the caller supplies
  /// through data.
  /// </summary>
  public virtual IntPtr GetBuffer() {
    IntPtr ret = FacePaintSDKPINVOKE.IImage_GetBuffer(swigCPtr);
    return ret;
  }

  public virtual void GetBufferCopy(IntPtr data) {
    FacePaintSDKPINVOKE.IImage_GetBufferCopy(swigCPtr, data);
  }

  public virtual bool IsEmpty() {
    bool ret = FacePaintSDKPINVOKE.IImage_IsEmpty(swigCPtr);
    return ret;
  }

  public virtual void SetModifiability(IImage.Modifiability modifiability) {
    FacePaintSDKPINVOKE.IImage_SetModifiability(swigCPtr, (int)modifiability);
  }

  public virtual IImage.Modifiability GetModifiability() {
    IImage.Modifiability ret = (IImage.Modifiability)FacePaintSDKPINVOKE.IImage_GetModifiability(swigCPtr);
    return ret;
  }

  public virtual void RotateImage(IImage.ImageRotation rotation) {
    FacePaintSDKPINVOKE.IImage_RotateImage(swigCPtr, (int)rotation);
  }

  public virtual bool CanConvertColor(IImage.Format format) {
    bool ret = FacePaintSDKPINVOKE.IImage_CanConvertColor(swigCPtr, (int)format);
    return ret;
  }

  /// <summary>
  /// CanConvertColor reports whether a target format is accepted, which can be checked before
  /// calling this method.
  /// </summary>
  public virtual void ConvertColor(IImage.Format format) {
    FacePaintSDKPINVOKE.IImage_ConvertColor(swigCPtr, (int)format);
  }

  /// <summary>
  /// Ordinals run from BGRX8888 at 0 to YUV_IYUV at 12, so FormatCount is 13, the number of formats
  /// listed before it.
  /// </summary>
  public enum Format {
    BGRX8888,
    RGBX8888,
    BGR888,
    RGB888,
    Intensity8,
    Intensity16,
    YUV_UYVY,
    YUV_YUY2,
    YUV_YVYU,
    YUV_NV12,
    YUV_NV21,
    YUV_YV12,
    YUV_IYUV,
    FormatCount
  }

  /// <summary>
  /// Ordinals run from 0 to 3 in quarter turns, and that ordinal is what RotateImage sends.
  /// </summary>
  public enum ImageRotation {
    NoRotation,
    Rotate90,
    Rotate180,
    Rotate270
  }

  /// <summary>
  /// ReadOnly crosses as 0 and ReadWrite as 1.
  /// </summary>
  public enum Modifiability {
    ReadOnly,
    ReadWrite
  }

  /// <summary>
  /// TopLeft crosses as 0 and BottomLeft as 1.
  /// </summary>
  public enum Origin {
    TopLeft,
    BottomLeft
  }

}

}
