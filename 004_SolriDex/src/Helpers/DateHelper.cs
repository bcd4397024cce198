/*
 * Maps a month number to its English name with a fixed switch, so the result never depends on the
 * device's culture settings.
 */
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public static class DateHelper
    {
        /// <summary>
        /// Accepts 1 through 12, so 3 gives "March"; any other value, such as 0, 13 or a negative
        /// number, matches no case and returns the empty string that ret starts with.
        /// </summary>
        public static string GetMonthName(int monthNum)
        {
            string ret = "";
            switch (monthNum)
            {
                case 1:
                    ret = "January";
                    break;
                case 2:
                    ret = "February";
                    break;
                case 3:
                    ret = "March";
                    break;
                case 4:
                    ret = "April";
                    break;
                case 5:
                    ret = "May";
                    break;
                case 6:
                    ret = "June";
                    break;
                case 7:
                    ret = "July";
                    break;
                case 8:
                    ret = "August";
                    break;
                case 9:
                    ret = "September";
                    break;
                case 10:
                    ret = "October";
                    break;
                case 11:
                    ret = "November";
                    break;
                case 12:
                    ret = "December";
                    break;
            }
            return ret;
        }
    }
}
