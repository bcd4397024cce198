namespace SolriDex
{
    /// <summary>
    /// Marks a store's themed config. ConfigLocator uses the first concrete implementer it finds
    /// instead of the default AppConfig.
    /// </summary>
    public interface IAppConfigThemed : IAppConfig
    {
    }
}
