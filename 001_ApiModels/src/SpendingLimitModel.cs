/*
 * Spending limit state: amount, timeframe text, whether it is exceeded and the message to show.
 */
namespace ApiModels
{
    public class SpendingLimitModel
    {
        public bool IsOverLimit { get; set; }
        public decimal LimitDollars { get; set; }
        public string LimitTimeframe { get; set; }
        public string OverlimitMessage { get; set; }
    }
}
