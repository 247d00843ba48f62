/*
 * Declares how authentication UI is shown and dismissed, and how success or failure is reported
 * back.
 */
namespace SelreBex.DrabetixNCAAFShared
{
    public interface IAuthenticationManager
    {
        void ShowAuthUI(object ui);
        void Dismiss();
        void OnAuthSucceeded();
        void OnAuthFailed();
    }
}
