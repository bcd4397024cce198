namespace SolriDex.Models
{
    /// <summary>
    /// The two flags are independent, so a synced object can still be out of sync.
    /// </summary>
    public interface ISyncable
    {
        /// <summary>
        /// True if this object has been synced at least once with server
        /// </summary>
        bool IsSynced { get; set; }
        
        /// <summary>
        /// True if this object is out of sync with the server
        /// </summary>
        bool IsOutOfSync { get; set; }
    }
}
