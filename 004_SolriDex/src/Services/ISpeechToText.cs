/*
 * Starts listening for speech until a pause, and can cancel the listening.
 */
namespace SolriDex.Services
{
    public interface ISpeechToText
    {
        void ListenUntilPause();

        void Cancel();
    }
}
