/*
 * A single-call contract whose one method opens settings.
 */
namespace SolriDex.Models
{
    public interface ISettingsService
    {
        void OpenSettings();
    }
}
