/*
 * Year and month entry for a picker, keeping numbers for logic and text for display.
 */
using SolriDex.Helpers;

namespace SolriDex.Models
{
    public class DatePickerItem
    {
        public string Year { get; set; }
        public int YearNum { get; set; }
        public string Month { get; set; }
        public int MonthNum { get; set; }
        /// <summary>
        /// Joins the year and the month name with " - ".
        /// </summary>
        public string Display => $"{Year} - {Month}";

        public DatePickerItem(int year, int month)
        {
            YearNum = year;
            Year = year.ToString();

            MonthNum = month;
            // The month name comes from DateHelper for the given number.
            Month = DateHelper.GetMonthName(MonthNum);
        }
    }
}
