/*
 * Matches calendar dates against a pattern of year, zero-based month and day, week of month and
 * weekday, where -1 in any field means every value. Parse builds a pattern from text, the
 * constructors build one from numbers or a DateTime, and the Evaluate overloads test a date,
 * zero-based date parts or another pattern against it. Specificity ranks patterns by which fields
 * are fixed, and ToString writes text that Parse reads back.
 */
using System;

namespace Fenrinix.Core.Evaluators
{
    public class DateEvaluator
    {
        #region Static methods
        public static DateEvaluator Parse(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string[] parts = str.Split(';');
                string str1 = parts[0];
                string str2 = parts.Length > 1 ? parts[1] : null;
                int year = -1;
                int month = -1;
                int day = -1;
                int week = -1;
                int weekday = -1;
                if (!string.IsNullOrEmpty(str1) && !string.Equals(str1, "*"))
                {
                    string[] parts1 = str1.Split('/');
                    // The part count picks the layout: three parts are year/month/day, two are
                    // month/day and one is day. Any other count leaves the whole date half at -1.
                    if (parts1.Length == 3)
                    {
                        // TryParse writes 0 when it fails, so the field is set back to -1 here. A
                        // part that contains "*" anywhere also counts as every.
                        if (parts1[0].Contains("*") || !int.TryParse(parts1[0], out year))
                            year = -1;
                        if (parts1[1].Contains("*") || !int.TryParse(parts1[1], out month))
                            month = -1;
                        if (parts1[2].Contains("*") || !int.TryParse(parts1[2], out day))
                            day = -1;
                    }
                    else if (parts1.Length == 2)
                    {
                        if (parts1[0].Contains("*") || !int.TryParse(parts1[0], out month))
                            month = -1;
                        if (parts1[1].Contains("*") || !int.TryParse(parts1[1], out day))
                            day = -1;
                    }
                    else if (parts1.Length == 1)
                    {
                        if (parts1[0].Contains("*") || !int.TryParse(parts1[0], out day))
                            day = -1;
                    }
                }
                if (!string.IsNullOrEmpty(str2) && !string.Equals(str2, "*"))
                {
                    string[] parts2 = str2.Split('/');
                    if (parts2.Length == 2)
                    {
                        if (parts2[0].Contains("*") || !int.TryParse(parts2[0], out week))
                            week = -1;
                        if (parts2[1].Contains("*") || !int.TryParse(parts2[1], out weekday))
                            weekday = -1;
                    }
                    else if (parts2.Length == 1)
                    {
                        if (parts2[0].Contains("*") || !int.TryParse(parts2[0], out weekday))
                            weekday = -1;
                    }
                }
                if (day < 0 || day > 30)
                    day = -1;
                if (month < 0 || month > 11)
                    month = -1;
                if (year < 0 || year > 9999)
                    year = -1;
                if (week < 0 || week > 4)
                    week = -1;
                if (weekday < 0 || weekday > 6)
                    weekday = -1;
                return new DateEvaluator(year, month, day, week, weekday);
            }
            return null;
        }
        #endregion

        #region Public members
        /// <summary>
        /// Year, Every = -1
        /// </summary>
        public readonly int Year;
        /// <summary>
        /// January = 0, ... December = 11, Every = -1
        /// </summary>
        public readonly int Month;
        /// <summary>
        /// 1. = 0, ... 31. = 30, Every = -1
        /// </summary>
        public readonly int Day;
        /// <summary>
        /// First week in month = 0, ... 4 week in month = 4, Every = -1
        /// </summary>
        public readonly int Week;
        /// <summary>
        /// Sunday = 0, ... Saturday = 6, Every = -1
        /// </summary>
        public readonly int Weekday;
        #endregion

        #region Public constructors
        /// <summary>
        /// Shifts the DateTime's one-based month and day to the zero-based fields. Week and weekday
        /// stay -1.
        /// </summary>
        public DateEvaluator(DateTime date)
            : this(date.Year, date.Month - 1, date.Day - 1)
        { }
        public DateEvaluator(int year, int month, int day)
            : this(year, month, day, -1, -1)
        { }
        public DateEvaluator(int year, int month, int day, int week, int weekday)
        {
            this.Year = year;
            this.Month = month;
            this.Day = day;
            this.Week = week;
            this.Weekday = weekday;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Each fixed field adds a power of two: year 16, month 8, day 4, week 2, weekday 1. A
        /// fixed year therefore outranks any mix of lower fields (8+4+2+1 = 15). Month and day
        /// fixed gives 12.
        /// </summary>
        public int Specificity
        {
            get
            {
                int specificity = 0;
                if (this.Year != -1) specificity += 1 << 4;
                if (this.Month != -1) specificity += 1 << 3;
                if (this.Day != -1) specificity += 1 << 2;
                if (this.Week != -1) specificity += 1 << 1;
                if (this.Weekday != -1) specificity += 1 << 0;
                return specificity;
            }
        }
        #endregion

        #region Public methods
        public bool Evaluate(int year, int month, int day)
        {
            // An impossible date, such as month 1, day 29, makes the DateTime constructor throw.
            // The exception is caught and reported as no match.
            try { return this.Evaluate(new DateTime(year, month + 1, day + 1)); }
            catch (Exception) { }
            return false;
        }
        public bool Evaluate(DateTime date)
        {
            if (this.Year != -1 && this.Year != date.Year) return false;
            if (this.Month != -1 && this.Month != date.Month - 1) return false;
            if (this.Day != -1 && this.Day != date.Day - 1) return false;
            // Week of month is (Day - 1) / 7, so days 1-7 are week 0, the 15th is 14 / 7 = 2, and
            // days 29-31 are week 4.
            if (this.Week != -1 && this.Week != (date.Day - 1) / 7) return false;
            if (this.Weekday != -1 && this.Weekday != (int)date.DayOfWeek) return false;
            return true;
        }
        /// <summary>
        /// Only this instance's -1 fields act as wildcards. A fixed field here matches eval only
        /// when eval holds the same value, so a broad pattern matches a narrower one but not the
        /// other way round.
        /// </summary>
        public bool Evaluate(DateEvaluator eval)
        {
            if (this.Year != -1 && this.Year != eval.Year) return false;
            if (this.Month != -1 && this.Month != eval.Month) return false;
            if (this.Day != -1 && this.Day != eval.Day) return false;
            if (this.Week != -1 && this.Week != eval.Week) return false;
            if (this.Weekday != -1 && this.Weekday != eval.Weekday) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Only the sum of year, month and day is hashed. Patterns that Equals accepts still
            // always get the same hash.
            return (this.Year + this.Month + this.Day).GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DateEvaluator);
        }
        public bool Equals(DateEvaluator eval)
        {
            if (eval == null) return false;
            if (eval == this) return true;
            if (this.Year != eval.Year) return false;
            if (this.Month != eval.Month) return false;
            if (this.Day != eval.Day) return false;
            if (this.Week != eval.Week) return false;
            if (this.Weekday != eval.Weekday) return false;
            return true;
        }
        public override string ToString()
        {
            // Wildcards are written as -1, which Parse reads back as every. A pattern with only
            // week or weekday fixed gives ";w/wd", whose empty date half Parse skips.
            string str = "";
            if (this.Year != -1 || this.Month != -1 || this.Day != -1)
                str += string.Format("{0}/{1}/{2}", this.Year, this.Month, this.Day);
            if (this.Week != -1 || this.Weekday != -1)
                str += string.Format(";{0}/{1}", this.Week, this.Weekday);
            return str;
        }
        #endregion
    }
}
