/*
 * Tells managed code that the engine has a new output frame. Constructing it creates a native
 * callback that this wrapper owns. A delegate is registered only when the runtime subclass
 * overrides OnFrameAvailable; otherwise the single delegate slot goes to native code as null.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// A director class, told by the engine that a new output frame can be fetched with GetLatestOutput. Native calls reach the
/// overrides of a managed subclass through delegates.
/// </summary>
public class IOutputCallback : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;
  private SwigDelegateIOutputCallback_0 swigDelegate0;

  internal IOutputCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Passing true makes this wrapper the owner, so Dispose or the finalizer deletes the native
  /// callback. The internal constructor with false never deletes it.
  /// </summary>
  public IOutputCallback() : this(FacePaintSDKPINVOKE.new_IOutputCallback(), true) {
    SwigDirectorConnect();
  }

  internal static HandleRef getCPtr(IOutputCallback obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IOutputCallback() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // The flag is cleared before the delete, so a second Dispose, from the finalizer or from
          // another thread waiting on the lock, skips the delete. The handle is zeroed either way.
          FacePaintSDKPINVOKE.delete_IOutputCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void OnFrameAvailable() {
    FacePaintSDKPINVOKE.IOutputCallback_OnFrameAvailable(swigCPtr);
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("OnFrameAvailable", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateIOutputCallback_0(SwigDirectorOnFrameAvailable);
    FacePaintSDKPINVOKE.IOutputCallback_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(IOutputCallback));
    return hasDerivedMethod;
  }

  private void SwigDirectorOnFrameAvailable() {
    OnFrameAvailable();
  }

  public delegate void SwigDelegateIOutputCallback_0();

  /// <summary>
  /// The array is empty so that GetMethod matches only the parameterless OnFrameAvailable. An
  /// overload that takes arguments does not count as an override.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] {   };
}

}
