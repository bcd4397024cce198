namespace ApiModels
{
    /// <summary>
    /// One entry listed on the locator page.
    /// </summary>
    public class LocatorDetail
    {
    }
}
