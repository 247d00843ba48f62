/*
 * Static factories over the P/Invoke layer. A zero native pointer becomes null; otherwise it is
 * wrapped with false as the second constructor argument, and DestroyFacePaint releases an instance
 * explicitly.
 */
using System;

namespace SelreBex.swig.FacePaintSDK {
public class FacePaintSDK {
  public static IFacePaint CreateFacePaint(string licenseKey) {
    IntPtr cPtr = FacePaintSDKPINVOKE.CreateFacePaint(licenseKey);
    IFacePaint ret = (cPtr == IntPtr.Zero) ? null : new IFacePaint(cPtr, false);
    return ret;
  }

  public static void DestroyFacePaint(IFacePaint facePaint) {
    FacePaintSDKPINVOKE.DestroyFacePaint(IFacePaint.getCPtr(facePaint));
  }

  public static IFacePaintInternal CreateFacePaintInternal(string licenseFile) {
    IntPtr cPtr = FacePaintSDKPINVOKE.CreateFacePaintInternal(licenseFile);
    IFacePaintInternal ret = (cPtr == IntPtr.Zero) ? null : new IFacePaintInternal(cPtr, false);
    return ret;
  }
}

}
