namespace SelreBex.swig.FacePaintSDK {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// A director class: native callbacks reach overrides in a managed subclass through delegates.
/// </summary>
public class ICalibrationCallback : IDisposable {
  /// <summary>
  /// Static: the most recently constructed callback. Native calls reach the object they were
  /// connected for, through its own director delegates.
  /// </summary>
  private static ICalibrationCallback instance;
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;
  /// <summary>
  /// The delegates are held in fields so the GC does not collect them while native code still holds
  /// their function pointers.
  /// </summary>
  private SwigDelegateICalibrationCallback_0 swigDelegate0;
  private SwigDelegateICalibrationCallback_1 swigDelegate1;
  private SwigDelegateICalibrationCallback_2 swigDelegate2;

  internal ICalibrationCallback(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Creates and owns a new native object, then records this as the static instance and wires up
  /// the directors.
  /// </summary>
  public ICalibrationCallback() : this(FacePaintSDKPINVOKE.new_ICalibrationCallback(), true) {
    instance = this;
    SwigDirectorConnect();
  }

  internal static HandleRef getCPtr(ICalibrationCallback obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ICalibrationCallback() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          FacePaintSDKPINVOKE.delete_ICalibrationCallback(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void OnCalibrationReset() {
    FacePaintSDKPINVOKE.ICalibrationCallback_OnCalibrationReset(swigCPtr);
  }

  public virtual void OnCalibrationStarted() {
    FacePaintSDKPINVOKE.ICalibrationCallback_OnCalibrationStarted(swigCPtr);
  }

  public virtual void OnCalibrationFinished() {
    FacePaintSDKPINVOKE.ICalibrationCallback_OnCalibrationFinished(swigCPtr);
  }

  /// <summary>
  /// A delegate is created only for methods a subclass overrides. The ones left null are passed to
  /// native code as null.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("OnCalibrationReset", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateICalibrationCallback_0(SwigDirectorOnCalibrationReset);
    if (SwigDerivedClassHasMethod("OnCalibrationStarted", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateICalibrationCallback_1(SwigDirectorOnCalibrationStarted);
    if (SwigDerivedClassHasMethod("OnCalibrationFinished", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateICalibrationCallback_2(SwigDirectorOnCalibrationFinished);
    FacePaintSDKPINVOKE.ICalibrationCallback_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  /// <summary>
  /// Looks up the runtime type's method with the exact parameter list, inherited ones included. A
  /// match whose declaring type is a subclass counts as an override.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ICalibrationCallback));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Forwards to this object, the one whose native object the delegates were connected to.
  /// </summary>
  private void SwigDirectorOnCalibrationReset() {
    OnCalibrationReset();
  }

  private void SwigDirectorOnCalibrationStarted() {
    OnCalibrationStarted();
  }

  private void SwigDirectorOnCalibrationFinished() {
    OnCalibrationFinished();
  }

  public delegate void SwigDelegateICalibrationCallback_0();
  public delegate void SwigDelegateICalibrationCallback_1();
  public delegate void SwigDelegateICalibrationCallback_2();

  /// <summary>
  /// Empty type arrays select the parameterless overloads of the callback methods.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] {  };
  private static Type[] swigMethodTypes1 = new Type[] {  };
  private static Type[] swigMethodTypes2 = new Type[] {  };
}

}
