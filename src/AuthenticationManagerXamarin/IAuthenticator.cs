using System;

namespace SelreBex.AuthenticationManagerXamarin
{
    /// <summary>
    /// The screen that asked for sign-in: it shows and closes the sign-in UI and hears how the
    /// sign-in ended.
    /// </summary>
    public interface IAuthenticator
    {
        void ShowAuthUI(object ui);
        void Dismiss();
        void OnAuthSucceeded();
        void OnAuthFailed();
    }

    /// <summary>
    /// The screen that asks the user for a birthdate and shows the too-young message.
    /// </summary>
    public interface IAgeVerificationView
    {
        void PromptUserForAge(string message, Action<DateTime> result);
        void ShowMinimumAgeErrorMessage(string title, string message);
    }
}
