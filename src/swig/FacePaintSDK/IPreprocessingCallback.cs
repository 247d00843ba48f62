/*
 * Tells managed code when the engine starts and when it finishes loading assets. The public
 * constructor creates a native callback that this wrapper owns. It then uses reflection to check
 * which of the two methods the runtime subclass overrides and connects delegates for only those.
 * Both methods take no parameters, so each check matches only the parameterless form.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// A director class, told by the engine when it starts and finishes loading assets. Native calls reach the
/// overrides of a managed subclass through delegates.
/// </summary>
public class IPreprocessingCallback : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;
  private SwigDelegateIPreprocessingCallback_0 swigDelegate0;
  /// <summary>
  /// Storing the delegates here keeps them alive as long as this wrapper. A slot stays null for a
  /// method that is not overridden, and director_connect then receives that null.
  /// </summary>
  private SwigDelegateIPreprocessingCallback_1 swigDelegate1;

  internal IPreprocessingCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public IPreprocessingCallback() : this(FacePaintSDKPINVOKE.new_IPreprocessingCallback(), true) {
    SwigDirectorConnect();
  }

  internal static HandleRef getCPtr(IPreprocessingCallback obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IPreprocessingCallback() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_IPreprocessingCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void OnPreprocessingStarted() {
    FacePaintSDKPINVOKE.IPreprocessingCallback_OnPreprocessingStarted(swigCPtr);
  }

  public virtual void OnPreprocessingFinished() {
    FacePaintSDKPINVOKE.IPreprocessingCallback_OnPreprocessingFinished(swigCPtr);
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("OnPreprocessingStarted", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateIPreprocessingCallback_0(SwigDirectorOnPreprocessingStarted);
    if (SwigDerivedClassHasMethod("OnPreprocessingFinished", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateIPreprocessingCallback_1(SwigDirectorOnPreprocessingFinished);
    // Both slots go to native code in one call, in the order Started then Finished, matching
    // delegate types 0 and 1.
    FacePaintSDKPINVOKE.IPreprocessingCallback_director_connect(swigCPtr, swigDelegate0, swigDelegate1);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // Returns true only when the method found on the runtime type is declared in a subclass of
    // IPreprocessingCallback. For a subclass that overrides only OnPreprocessingFinished, Started
    // resolves to the base class and gives false, while Finished gives true.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(IPreprocessingCallback));
    return hasDerivedMethod;
  }

  private void SwigDirectorOnPreprocessingStarted() {
    OnPreprocessingStarted();
  }

  private void SwigDirectorOnPreprocessingFinished() {
    OnPreprocessingFinished();
  }

  public delegate void SwigDelegateIPreprocessingCallback_0();
  public delegate void SwigDelegateIPreprocessingCallback_1();

  private static Type[] swigMethodTypes0 = new Type[] {   };
  private static Type[] swigMethodTypes1 = new Type[] {   };
}

}
