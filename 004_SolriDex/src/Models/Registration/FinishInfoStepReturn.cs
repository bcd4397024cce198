/*
 * ICarouselStepReturn carrying two flags, MarketingOptIn and AcceptTerms, both false by default.
 */
using System;

namespace SolriDex.Models.Registration
{
    public class FinishInfoStepReturn : ICarouselStepReturn
    {
        public Boolean MarketingOptIn { get; set; }

        public bool AcceptTerms { get; set; }
    }
}
