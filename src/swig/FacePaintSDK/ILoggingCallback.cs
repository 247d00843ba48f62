/*
 * Delivers the engine's log lines to managed code at three levels. The public constructor creates
 * a native callback that this wrapper owns. SwigDirectorConnect then uses reflection to find which
 * of LogInfo, LogWarning and LogError the runtime subclass overrides. It passes delegates for only
 * those methods to native code, which calls back through the private SwigDirector methods. Dispose
 * frees the native object once, whether it is called directly or from the finalizer.
 */
namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// A director class that receives the engine's log messages. Native calls reach the
/// overrides of a managed subclass through delegates.
/// </summary>
public class ILoggingCallback : IDisposable {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;
  /// <summary>
  /// These fields keep each delegate alive as long as this wrapper; a delegate handed to native
  /// code and then collected could no longer be called. A slot stays null when its method is not
  /// overridden.
  /// </summary>
  private SwigDelegateILoggingCallback_0 swigDelegate0;
  private SwigDelegateILoggingCallback_1 swigDelegate1;
  private SwigDelegateILoggingCallback_2 swigDelegate2;

  internal ILoggingCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public ILoggingCallback() : this(FacePaintSDKPINVOKE.new_ILoggingCallback(), true) {
    // This runs from the base constructor, before any subclass constructor body. GetType already
    // returns the runtime subclass at that point, so the reflection check still sees its
    // overrides.
    SwigDirectorConnect();
  }

  internal static HandleRef getCPtr(ILoggingCallback obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ILoggingCallback() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_ILoggingCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void LogInfo(string message) {
    FacePaintSDKPINVOKE.ILoggingCallback_LogInfo(swigCPtr, message);
  }

  public virtual void LogWarning(string message) {
    FacePaintSDKPINVOKE.ILoggingCallback_LogWarning(swigCPtr, message);
  }

  public virtual void LogError(string message) {
    FacePaintSDKPINVOKE.ILoggingCallback_LogError(swigCPtr, message);
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("LogInfo", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateILoggingCallback_0(SwigDirectorLogInfo);
    if (SwigDerivedClassHasMethod("LogWarning", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateILoggingCallback_1(SwigDirectorLogWarning);
    if (SwigDerivedClassHasMethod("LogError", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateILoggingCallback_2(SwigDirectorLogError);
    FacePaintSDKPINVOKE.ILoggingCallback_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // DeclaringType is ILoggingCallback itself when no subclass overrides the method, and
    // IsSubclassOf is false for a type compared with itself. For a subclass that overrides only
    // LogError, LogError resolves to that subclass and gives true, while LogInfo and LogWarning
    // give false.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ILoggingCallback));
    return hasDerivedMethod;
  }

  private void SwigDirectorLogInfo(string message) {
    LogInfo(message);
  }

  private void SwigDirectorLogWarning(string message) {
    LogWarning(message);
  }

  private void SwigDirectorLogError(string message) {
    LogError(message);
  }

  public delegate void SwigDelegateILoggingCallback_0(string message);
  public delegate void SwigDelegateILoggingCallback_1(string message);
  public delegate void SwigDelegateILoggingCallback_2(string message);

  private static Type[] swigMethodTypes0 = new Type[] { typeof(string) };
  private static Type[] swigMethodTypes1 = new Type[] { typeof(string) };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(string) };
}

}
