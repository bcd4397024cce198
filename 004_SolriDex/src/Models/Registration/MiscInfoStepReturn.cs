/*
 * ICarouselStepReturn carrying Answer2, Answer3 and the UserMiscFieldConfigViewModel sequence in
 * Fields, with no logic.
 */
using ApiModels;
using System.Collections.Generic;

namespace SolriDex.Models.Registration
{
    public class MiscInfoStepReturn : ICarouselStepReturn
    {
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }

        public IEnumerable<UserMiscFieldConfigViewModel> Fields { get; set; }
    }
}
