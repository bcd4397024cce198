/*
 * ICarouselStepReturn carrying requested username, company name, password and its confirmation as
 * plain strings; nothing here compares them.
 */
using System;

namespace SolriDex.Models.Registration
{
    public class PersonalInfoStepReturn : ICarouselStepReturn
    {
        public String RequestedUsername { get; set; }

        public String CompanyName { get; set; }

        public String Password { get; set; }

        public String ConfirmPassword { get; set; }
    }
}
