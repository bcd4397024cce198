namespace SolriDex.Services
{
    /// <summary>
    /// Constants used by the speech to text system
    /// </summary>
    public class SpeechToTextConstants
    {
        /// <summary>
        /// Used as tags for speech to text results.
        /// </summary>
        public const string STT = "STT";
        public const string FINAL = "FINAL";
        public const string CANCELED = "CANCELED";
    }
}
