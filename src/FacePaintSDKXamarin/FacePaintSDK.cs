/*
 * Static wrappers over native calls: the create methods turn a returned native pointer into a
 * managed wrapper, and DestroyFacePaint hands a wrapper's pointer back to native code.
 */
using System;

namespace SelreBex.FacePaintSDKXamarin
{
	public class FacePaintSDK 
	{

	  public FacePaintSDK() {
	  }

	  public static IFacePaint CreateFacePaint(string licenseKey) {
	    IntPtr cPtr = FacePaintSDKPINVOKE.CreateFacePaint(licenseKey);
	    // A zero pointer from native code gives null rather than a wrapper, so callers must check
	    // the result before use.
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
