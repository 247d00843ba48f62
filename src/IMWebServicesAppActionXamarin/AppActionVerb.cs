namespace SelreBex.IMWebServicesAppActionXamarin
{
    /// <summary>
    /// What an app action asks of the app, as the server names it in "verb". An action without a
    /// verb reads as verb_null and is never run.
    /// </summary>
    public enum AppActionVerb
    {
        verb_null,
        Message,
        Continue
    }
}
