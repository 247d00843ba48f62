/*
 * Abstract base declaring ToggleCamera and a DeviceChanged callback, built on Java.Lang.Object.
 */
using System;
namespace SelreBex.CameraManagerXamarin
{
    public abstract class ICameraManager : Java.Lang.Object
    {
        public Action DeviceChanged;
        public abstract void ToggleCamera();
    }
}
