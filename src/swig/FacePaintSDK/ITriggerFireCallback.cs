/*
 * Lets managed code react when the engine fires a mask trigger, and passes in the trigger's name.
 * The public constructor creates a native callback that this wrapper owns. It registers a delegate
 * only when the runtime subclass overrides OnTriggerFired(string); native calls then reach that
 * override through SwigDirectorOnTriggerFired.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// A director class, told by the engine when a mask trigger fires. Native calls reach the
/// overrides of a managed subclass through delegates.
/// </summary>
public class ITriggerFireCallback : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;
  /// <summary>
  /// Kept in a field so the marshalled delegate lives as long as this wrapper. It stays null when
  /// OnTriggerFired is not overridden.
  /// </summary>
  private SwigDelegateITriggerFireCallback_0 swigDelegate0;

  internal ITriggerFireCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public ITriggerFireCallback() : this(FacePaintSDKPINVOKE.new_ITriggerFireCallback(), true) {
    SwigDirectorConnect();
  }

  internal static HandleRef getCPtr(ITriggerFireCallback obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITriggerFireCallback() {
    Dispose();
  }

  public virtual void Dispose() {
    // lock(this) makes a direct Dispose and the finalizer's call run one at a time. The zero check
    // then makes the second call do nothing except SuppressFinalize.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_ITriggerFireCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void OnTriggerFired(string triggerName) {
    FacePaintSDKPINVOKE.ITriggerFireCallback_OnTriggerFired(swigCPtr, triggerName);
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("OnTriggerFired", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITriggerFireCallback_0(SwigDirectorOnTriggerFired);
    FacePaintSDKPINVOKE.ITriggerFireCallback_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITriggerFireCallback));
    return hasDerivedMethod;
  }

  private void SwigDirectorOnTriggerFired(string triggerName) {
    OnTriggerFired(triggerName);
  }

  public delegate void SwigDelegateITriggerFireCallback_0(string triggerName);

  /// <summary>
  /// Matches OnTriggerFired by its single string parameter, so an overload with other parameters is
  /// not taken as the override.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(string) };
}

}
