namespace SelreBex.ValdaLio.Content
{
    /// <summary>
    /// Makes the app's own AppStringsModel subclass, which the league converter fills from the
    /// league's "localizations".
    /// </summary>
    public interface IAppStringsModelFactory
    {
        AppStringsModel CreateAppStringsModel();
    }
}
