/*
 * Parses five-field cron strings (minute, hour, day of month, month, day of week) into sorted sets
 * of allowed numbers, then searches forward or backward in time for the nearest minute that
 * satisfies every set. Parse splits the string on whitespace and fills absent trailing fields with
 * "*". It hands each field to its own Parse*Expression method, which splits on commas, matches
 * each entry against an anchored pattern, expands single values, ranges and steps, then filters,
 * deduplicates and sorts. The resulting arrays are fixed at construction and only read by the
 * search helpers. GetNext and GetPrevious walk month by month, then through day, hour and minute
 * via GetNextInternal or GetPreviousInternal, and repeat the search while the given time zone
 * reports the result as an invalid local time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.Utils.Classes
{
    /// <summary>
    /// Cron expression parser and schedule trigger.
    /// </summary>
    public partial class CronExpression : IScheduleTrigger
    {
        #region RegEx

        /// <summary>
        /// Minute values 0-59: the optional leading digit limits the tens to 0-5, so "60" fails
        /// because $ cannot follow the first digit.
        /// </summary>
        private const string MinuteNumberPattern = "[0-5]?\\d";
        private const string MinuteIncrementPattern = "\\d?\\d";

        /// <summary>
        /// Named groups: n holds "*" or one number, s and e the ends of a range, i the optional
        /// step after "/". The ^ and $ anchors make the whole comma-separated entry match, so "5x"
        /// is rejected instead of matching its prefix.
        /// </summary>
        private const string MinutesEntryParsePattern = "^(?:(?'n'\\*|" + MinuteNumberPattern +
                                                        ")|(?'s'" + MinuteNumberPattern + ")-(?'e'" + MinuteNumberPattern + "))(?:\\/(?'i'" +
                                                        MinuteIncrementPattern + "))?$";

        /// <summary>
        /// The first branch covers 0-19 and the second 20-23, so "24" fails; the alternation sits
        /// inside a group in the full pattern, so its | stays local.
        /// </summary>
        private const string HourNumberPattern = "[01]?\\d|2[0-3]";
        private const string HourIncrementPattern = "\\d?\\d";
        private const string HoursEntryParsePattern = "^(?:(?'n'\\*|" + HourNumberPattern + ")|(?'s'"
                                                      + HourNumberPattern + ")-(?'e'" + HourNumberPattern + "))(?:\\/(?'i'" + HourIncrementPattern + "))?$";

        /// <summary>
        /// Accepts 0 through 31; which of these a month actually has is settled later in GetDays.
        /// </summary>
        private const string DayNumberPattern = "[0-2]?\\d|3[01]";
        /// <summary>
        /// "L" alone or "L" followed by 0-30, in any letter case; GetReverseDayNumber turns these
        /// into 0 or negative numbers that count back from a month's last day.
        /// </summary>
        private const string DayReverseNumberPattern = "(?i:L|L[0-2]?\\d|L30)";
        private const string DayIncrementPattern = "\\d?\\d";
        /// <summary>
        /// Adds two branches to the common layout: rn for a single L-form day and rs/re for a range
        /// with L-forms at both ends, so a range cannot mix a plain day with an L-form.
        /// </summary>
        private const string DaysEntryParsePattern = "^(?:(?'n'\\*|" + DayNumberPattern + ")|(?'rn'" + DayReverseNumberPattern + ")|(?'s'" + DayNumberPattern + ")-(?'e'" + DayNumberPattern + ")|(?'rs'" + DayReverseNumberPattern + ")-(?'re'" + DayReverseNumberPattern + "))(?:\\/(?'i'" + DayIncrementPattern + "))?$";

        /// <summary>
        /// MonthNumberByName compares upper-cased input against these constants, so they must stay
        /// in upper case.
        /// </summary>
        private const string M01 = "JAN";
        private const string M02 = "FEB";
        private const string M03 = "MAR";
        private const string M04 = "APR";
        private const string M05 = "MAY";
        private const string M06 = "JUN";
        private const string M07 = "JUL";
        private const string M08 = "AUG";
        private const string M09 = "SEP";
        private const string M10 = "OCT";
        private const string M11 = "NOV";
        private const string M12 = "DEC";

        /// <summary>
        /// Accepts 0-12 with an optional leading zero; 0 passes here but is removed by the 1-12
        /// filter in ParseMonthsExpression.
        /// </summary>
        private const string MonthNumberPattern = "0?\\d|1[0-2]";
        /// <summary>
        /// The inline (?i:) option makes names case-insensitive, so "jan", "Jan" and "JAN" all
        /// match.
        /// </summary>
        private const string MonthNamePattern = "(?i:" + M01 + "|" + M02 + "|" + M03 + "|" + M04 + "|" + M05 + "|" + M06 + "|" + M07 + "|" + M08 + "|" + M09 + "|" + M10 + "|" + M11 + "|" + M12 + ")";
        private const string MonthIdPattern = MonthNumberPattern + "|" + MonthNamePattern;
        private const string MonthIncrementPattern = "\\d?\\d";
        /// <summary>
        /// Names and numbers may be mixed in one entry, e.g. "JAN-3" expands to 1, 2, 3.
        /// </summary>
        private const string MonthsEntryParsePattern = "^(?:(?'n'\\*|" + MonthIdPattern + ")|(?'s'" + MonthIdPattern + ")-(?'e'" + MonthIdPattern + "))(?:\\/(?'i'" + MonthIncrementPattern + "))?$";

        /// <summary>
        /// Numbered with Sunday as 0, the same order as the DayOfWeek values that DowToInt produces
        /// during the search.
        /// </summary>
        private const string DOW0 = "SUN";
        private const string DOW1 = "MON";
        private const string DOW2 = "TUE";
        private const string DOW3 = "WED";
        private const string DOW4 = "THU";
        private const string DOW5 = "FRI";
        private const string DOW6 = "SAT";

        /// <summary>
        /// Only 0-6 are accepted, so "7" is not treated as Sunday and fails the pattern.
        /// </summary>
        private const string DowNumberPattern = "[0-6]";
        private const string DowNamePattern = "(?i:" + DOW0 + "|" + DOW1 + "|" + DOW2 + "|" + DOW3 + "|" + DOW4 + "|" + DOW5 + "|" + DOW6 + ")";
        private const string DowIdPattern = DowNumberPattern + "|" + DowNamePattern;
        private const string DowIncrementPattern = "\\d";
        private const string DowsEntryParsePattern = "^(?:(?'n'\\*|" + DowIdPattern + ")|(?'s'" + DowIdPattern + ")-(?'e'" + DowIdPattern + "))(?:\\/(?'i'" + DowIncrementPattern + "))?$";

        /// <summary>
        /// Each accessor returns the Regex for one field's pattern; the parse methods call it once
        /// per comma-separated entry.
        /// </summary>
        [GeneratedRegex(MinutesEntryParsePattern)]
        private static partial Regex GetMinutesEntryParseRegex();

        [GeneratedRegex(HoursEntryParsePattern)]
        private static partial Regex GetHoursEntryParseRegex();

        [GeneratedRegex(DaysEntryParsePattern)]
        private static partial Regex GetDaysEntryParseRegex();

        [GeneratedRegex(MonthsEntryParsePattern)]
        private static partial Regex GetMonthsEntryParseRegex();

        [GeneratedRegex(DowsEntryParsePattern)]
        private static partial Regex GetDowsEntryParseRegex();

        /// <summary>
        /// Splits on any run of whitespace, so tabs or several spaces separate fields just as one
        /// space does.
        /// </summary>
        [GeneratedRegex(@"\s+")]
        private static partial Regex GetSplitRegex();

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps both the field strings and the expanded numbers; each sequence is turned into an
        /// array here and read from those arrays afterwards. Expression is rebuilt with single
        /// spaces and with any "*" defaults filled in by Parse, so "5  *" is stored as "5 * * * *".
        /// </summary>
        protected CronExpression(string minutesExpression, IEnumerable<int> minutes,
            string hoursExpression, IEnumerable<int> hours,
            string daysExpression, IEnumerable<int> days,
            string monthsExpression, IEnumerable<int> months,
            string dowsExpression, IEnumerable<int> dows)
        {
            MinutesExpression = minutesExpression;
            HoursExpression = hoursExpression;
            DaysExpression = daysExpression;
            MonthsExpression = monthsExpression;
            DowsExpression = dowsExpression;
            Expression =
                $"{minutesExpression} {hoursExpression} {daysExpression} {monthsExpression} {dowsExpression}";

            _minutes = minutes.ToArray();
            _hours = hours.ToArray();
            _days = days.ToArray();
            _months = months.ToArray();
            _dows = dows.ToArray();
        }

        #endregion

        #region Parse methods

        /// <summary>
        /// Constructs a new instance of the <see cref="CronExpression"/> class.
        /// </summary>
        /// <param name="expression">The cron-expression string to parse.</param>
        /// <returns>Returns new <see cref="CronExpression"/> instance.</returns>
        public static CronExpression Parse(string expression)
        {
            // Leading whitespace yields an empty first token, which then fails minutes parsing
            // with an ArgumentException.
            var tokens = GetSplitRegex().Split(expression);

            // More than five fields is rejected; fewer are allowed and padded with "*" below.
            if (tokens.Length == 0 || tokens.Length > 5)
                throw new ArgumentException("Invalid cron expression \"" + expression + "\".");

            // Fields are parsed left to right, so the exception from the first invalid field is
            // the one that propagates.
            var minEx = tokens[0];
            var minutes = ParseMinutesExpression(minEx);
            // A missing trailing field defaults to "*", so "30 8" means 08:30 on every day.
            var hoursEx = tokens.Length > 1 ? tokens[1] : "*";
            var hours = ParseHoursExpression(hoursEx);
            var daysEx = tokens.Length > 2 ? tokens[2] : "*";
            var days = ParseDaysExpression(daysEx);
            var monthsEx = tokens.Length > 3 ? tokens[3] : "*";
            var months = ParseMonthsExpression(monthsEx);
            var dowsEx = tokens.Length > 4 ? tokens[4] : "*";
            var dows = ParseDowsExpression(dowsEx);

            return new CronExpression(minEx, minutes, hoursEx, hours, daysEx, days, monthsEx, months, dowsEx, dows);
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="CronExpression"/> class.
        /// </summary>
        /// <param name="expression">The cron-expression string to parse.</param>
        /// <param name="result">Parsed <see cref="CronExpression"/> instance.</param>
        /// <returns></returns>
        public static bool TryParse(string expression, [NotNullWhen(true)] out CronExpression? result)
        {
            // Any exception from Parse is swallowed, including the ArgumentNullException
            // Regex.Split throws for a null string; the return value only reports whether a result
            // was produced.
            try
            {
                result = Parse(expression);
            }
            catch
            {
                result = null;
            }
            return result != null;
        }

        /// <summary>
        /// Parses minutes cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <returns>Parsed minutes numbers.</returns>
        public static int[] ParseMinutesExpression(string expression)
        {
            // Collects the values of all entries before filtering; entries may overlap and are
            // merged at the end.
            List<int> minutes = new List<int>();

            int entryNumber = 1;
            // Commas separate entries; an empty entry, as in "1,,2", fails the pattern and is
            // reported with its position.
            string[] tokens = expression.Split(',');
            foreach (string t in tokens)
            {
                Match m = GetMinutesEntryParseRegex().Match(t);

                if (!m.Success)
                {
                    // A single-entry expression is reported as a whole, while a multi-entry one
                    // names the bad entry and its position counted from 1.
                    if (tokens.Length == 1)
                        throw new ArgumentException("Invalid minutes expression \"" + expression + "\".");
                    throw new ArgumentException(
                        $"Invalid minutes expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }

                int s, e;
                // The step is read first because its presence changes where a single-number entry
                // ends.
                int? i = m.Groups["i"].Success ? int.Parse(m.Groups["i"].Value) : null;

                if (m.Groups["n"].Success)
                {
                    string number = m.Groups["n"].Value;
                    // "*" spans 0-59; a single number with a step runs from that number to 59,
                    // e.g. "10/20" gives 10, 30, 50, while without a step it stands alone.
                    s = number == "*" ? 0 : int.Parse(number);
                    e = number == "*" || i != null ? 59 : s;
                }
                else if (m.Groups["s"].Success && m.Groups["e"].Success)
                {
                    s = int.Parse(m.Groups["s"].Value);
                    e = int.Parse(m.Groups["e"].Value);
                    // A descending range such as "50-10" is rejected rather than wrapped around
                    // the hour.
                    if (s > e)
                        throw new ArgumentException(
                            $"Invalid minutes range expression \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }
                else
                    throw new NotSupportedException(
                        $"Unexpected minutes expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");

                // No step means every value; a step of 0 yields only the start, which also keeps
                // the loop below from repeating forever with v += 0.
                i ??= 1;
                if (i == 0)
                    minutes.Add(s);
                else
                    for (int v = s; v <= e; v += i.Value)
                        minutes.Add(v);

                entryNumber++;
            }

            List<int> distinct = new List<int>();
            // Removes values outside 0-59, merges duplicates such as "5,0-10" and sorts ascending;
            // the search helpers depend on this order.
            distinct.AddRange(minutes.Where(p => p >= 0)
                .Where(p => p < 60)
                .Distinct()
                .Order());
            int[] ints = distinct.ToArray();
            // An empty set is refused, so a constructed instance never holds a field that can
            // never match.
            if (ints.Length == 0)
                throw new ArgumentException("Invalid minutes expression \"" + expression + "\".");
            return ints;
        }

        /// <summary>
        /// Parses minutes cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <param name="result">Parsed minutes.</param>
        /// <returns></returns>
        public static bool TryParseMinutesExpression(string expression, [NotNullWhen(true)] out int[]? result)
        {
            // Same pattern as TryParse: any failure becomes false with a null result.
            try
            {
                result = ParseMinutesExpression(expression);
            }
            catch
            {
                result = null;
            }
            return result != null;
        }

        /// <summary>
        /// Parses hours cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <returns>Parsed hours numbers.</returns>
        public static int[] ParseHoursExpression(string expression)
        {
            // Same scheme as minutes with bounds 0-23; e.g. "8-17/3" gives 8, 11, 14, 17.
            List<int> hours = new List<int>();

            int entryNumber = 1;
            string[] tokens = expression.Split(',');
            foreach (string t in tokens)
            {
                Match m = GetHoursEntryParseRegex().Match(t);

                if (!m.Success)
                {
                    if (tokens.Length == 1)
                        throw new ArgumentException("Invalid hours expression \"" + expression + "\".");
                    throw new ArgumentException(
                        $"Invalid hours expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }

                int s, e;
                int? i = m.Groups["i"].Success ? int.Parse(m.Groups["i"].Value) : null;

                if (m.Groups["n"].Success)
                {
                    string number = m.Groups["n"].Value;
                    s = number == "*" ? 0 : int.Parse(number);
                    // "*" spans 0-23; a single hour with a step runs to 23, so "6/6" gives 6, 12,
                    // 18.
                    e = number == "*" || i != null ? 23 : s;
                }
                else if (m.Groups["s"].Success && m.Groups["e"].Success)
                {
                    s = int.Parse(m.Groups["s"].Value);
                    e = int.Parse(m.Groups["e"].Value);
                    // A range such as "22-2" is rejected instead of crossing midnight.
                    if (s > e)
                        throw new ArgumentException(
                            $"Invalid hours range expression \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }
                else
                    throw new NotSupportedException(
                        $"Unexpected hours expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");

                // A step of 0 keeps only the start hour.
                i ??= 1;
                if (i == 0)
                    hours.Add(s);
                else
                    for (int v = s; v <= e; v += i.Value)
                        hours.Add(v);

                entryNumber++;
            }

            List<int> distinct = new List<int>();
            // Keeps 0-23, merges duplicates and sorts ascending for TryGetNextHour and GetHours.
            distinct.AddRange(hours.Where(p => p >= 0)
                .Where(p => p < 24)
                .Distinct()
                .Order());
            int[] ints = distinct.ToArray();
            if (ints.Length == 0)
                throw new ArgumentException("Invalid hours expression \"" + expression + "\".");
            return ints;
        }

        /// <summary>
        /// Parses hours cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <param name="result">Parsed hours.</param>
        /// <returns></returns>
        public static bool TryParseHoursExpression(string expression, [NotNullWhen(true)] out int[]? result)
        {
            // Any failure becomes false with a null result.
            try
            {
                result = ParseHoursExpression(expression);
            }
            catch
            {
                result = null;
            }
            return result != null;
        }

        /// <summary>
        /// Converts an L-form to a day offset: "L" gives 0 and "L3" gives -3. The pattern
        /// guarantees digits after the letter, so int.Parse sees only a number; "L0" also gives 0.
        /// </summary>
        private static int GetReverseDayNumber(string value)
        {
            if (string.Equals(value, "L", StringComparison.OrdinalIgnoreCase))
                return 0;
            return -int.Parse(value.Substring(1, value.Length - 1));
        }

        /// <summary>
        /// Parses days cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <returns>Parsed days numbers.</returns>
        public static int[] ParseDaysExpression(string expression)
        {
            // Values come in two kinds: 1-31 for plain days, 0 and below for days counted back
            // from the last day.
            List<int> days = new List<int>();

            int entryNumber = 1;
            string[] tokens = expression.Split(',');
            foreach (string t in tokens)
            {
                Match m = GetDaysEntryParseRegex().Match(t);

                if (!m.Success)
                {
                    if (tokens.Length == 1)
                        throw new ArgumentException("Invalid days expression \"" + expression + "\".");
                    throw new ArgumentException($"Invalid days expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }

                int s, e;
                int? i = m.Groups["i"].Success ? int.Parse(m.Groups["i"].Value) : null;

                if (m.Groups["n"].Success)
                {
                    string number = m.Groups["n"].Value;
                    // "*" spans 1-31, not 0; a plain day with a step runs to 31, e.g. "1/10" gives
                    // 1, 11, 21, 31.
                    s = number == "*" ? 1 : int.Parse(number);
                    e = (number == "*" || i != null) ? 31 : s;
                }
                else if (m.Groups["rn"].Success)
                {
                    string rNumber = m.Groups["rn"].Value;
                    // A single L-form with a step runs toward 0, the last day: "L6/2" yields -6,
                    // -4, -2, 0, which in a 31-day month are days 25, 27, 29 and 31.
                    s = GetReverseDayNumber(rNumber);
                    e = i != null ? 0 : s;
                }
                else if (m.Groups["s"].Success && m.Groups["e"].Success)
                {
                    s = int.Parse(m.Groups["s"].Value);
                    e = int.Parse(m.Groups["e"].Value);
                    // Descending plain ranges such as "25-5" are rejected.
                    if (s > e)
                        throw new ArgumentException(
                            $"Invalid days range expression \"{t}\". Expression: \"{expression}\", entry #{entryNumber} .");
                }
                else if (m.Groups["rs"].Success && m.Groups["re"].Success)
                {
                    s = GetReverseDayNumber(m.Groups["rs"].Value);
                    e = GetReverseDayNumber(m.Groups["re"].Value);
                    // With negative values, "L1-L5" gives -1 > -5 and throws; L-ranges must be
                    // written from the farther day to the nearer one, as "L5-L1".
                    if (s > e)
                        throw new ArgumentException(
                            $"Invalid days range expression \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }
                else
                    throw new NotSupportedException(
                        $"Unexpected days expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");

                // A step of 0 keeps only the start day.
                i ??= 1;
                if (i == 0)
                    days.Add(s);
                else
                    for (int v = s; v <= e; v += i.Value)
                        days.Add(v);

                entryNumber++;
            }

            List<int> distinct = new List<int>();
            // Bounds -30..31 keep both plain days and L-forms; numbers beyond a given month's
            // length are simply never matched in GetDays.
            distinct.AddRange(days
                .Where(p => p >= -30)
                .Where(p => p <= 31)
                .Distinct()
                .Order());
            int[] ints = distinct.ToArray();
            // An empty set is refused so the search never runs with a day field that cannot match.
            if (ints.Length == 0)
                throw new ArgumentException("Invalid days expression \"" + expression + "\".");
            return ints;
        }

        /// <summary>
        /// Parses days cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <param name="result">Parsed days.</param>
        /// <returns></returns>
        public static bool TryParseDaysExpression(string expression, [NotNullWhen(true)] out int[]? result)
        {
            // Any failure becomes false with a null result.
            try
            {
                result = ParseDaysExpression(expression);
            }
            catch
            {
                result = null;
            }
            return result != null;
        }

        /// <summary>
        /// Upper-cases the input and compares it with the month constants; the pattern lets only
        /// those names reach this method.
        /// </summary>
        private static int MonthNumberByName(string value) => value.ToUpper() switch
        {
            M01 => 1,
            M02 => 2,
            M03 => 3,
            M04 => 4,
            M05 => 5,
            M06 => 6,
            M07 => 7,
            M08 => 8,
            M09 => 9,
            M10 => 10,
            M11 => 11,
            M12 => 12,
            _ => throw new ArgumentException("Invalid month name \"" + value + "\".", nameof(value))
        };

        /// <summary>
        /// Numeric text is used as is, anything else goes through the name table.
        /// </summary>
        private static int GetMonthNumber(string value) => int.TryParse(value, out int i) ? i : MonthNumberByName(value);

        /// <summary>
        /// Parses months of the year cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <returns>Parsed month numbers.</returns>
        public static int[] ParseMonthsExpression(string expression)
        {
            // Same scheme as the other fields, with names converted through GetMonthNumber.
            List<int> months = new List<int>();

            int entryNumber = 1;
            string[] tokens = expression.Split(',');
            foreach (string t in tokens)
            {
                Match m = GetMonthsEntryParseRegex().Match(t);

                if (!m.Success)
                {
                    if (tokens.Length == 1)
                        throw new ArgumentException("Invalid months expression \"" + expression + "\".");
                    throw new ArgumentException(
                        $"Invalid months expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }

                int s, e;
                int? i = m.Groups["i"].Success ? int.Parse(m.Groups["i"].Value) : null;

                if (m.Groups["n"].Success)
                {
                    string number = m.Groups["n"].Value;
                    // "*" spans 1-12; a single month with a step runs to 12, so "JUN/2" gives 6,
                    // 8, 10, 12.
                    s = number == "*" ? 1 : GetMonthNumber(number);
                    e = number == "*" || i != null ? 12 : s;
                }
                else if (m.Groups["s"].Success && m.Groups["e"].Success)
                {
                    s = GetMonthNumber(m.Groups["s"].Value);
                    e = GetMonthNumber(m.Groups["e"].Value);
                    // A range such as "NOV-FEB" is rejected rather than wrapping past December.
                    if (s > e)
                        throw new ArgumentException(
                            $"Invalid months range expression \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }
                else
                    throw new NotSupportedException(
                        $"Unexpected months expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");

                // A step of 0 keeps only the start month.
                i ??= 1;
                if (i == 0)
                    months.Add(s);
                else
                    for (int v = s; v <= e; v += i.Value)
                        months.Add(v);

                entryNumber++;
            }

            List<int> distinct = new List<int>();
            // Drops 0 and anything above 12; an expression of just "0" therefore ends up empty and
            // throws below.
            distinct.AddRange(months
                .Where(p => p >= 1)
                .Where(p => p <= 12)
                .Distinct()
                .Order());
            int[] ints = distinct.ToArray();
            if (ints.Length == 0)
                throw new ArgumentException("Invalid months expression \"" + expression + "\".");
            return ints;
        }

        /// <summary>
        /// Parses months of the year cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <param name="result">Parsed months.</param>
        /// <returns></returns>
        public static bool TryParseMonthsExpression(string expression, [NotNullWhen(true)] out int[]? result)
        {
            // Any failure becomes false with a null result.
            try
            {
                result = ParseMonthsExpression(expression);
            }
            catch
            {
                result = null;
            }
            return result != null;
        }

        /// <summary>
        /// Upper-cases the input and compares it with the day-name constants, so Sunday maps to 0.
        /// </summary>
        private static int DowNumberByName(string value) => value.ToUpper() switch
        {
            DOW0 => 0,
            DOW1 => 1,
            DOW2 => 2,
            DOW3 => 3,
            DOW4 => 4,
            DOW5 => 5,
            DOW6 => 6,
            _ => throw new ArgumentException("Invalid day of the week name \"" + value + "\".", nameof(value))
        };

        /// <summary>
        /// Numeric text is used as is, anything else goes through the day-name table.
        /// </summary>
        private static int GetDowNumber(string value) => int.TryParse(value, out int i) ? i : DowNumberByName(value);

        /// <summary>
        /// Parses days of the week cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <returns>Parsed day of the week numbers.</returns>
        public static int[] ParseDowsExpression(string expression)
        {
            // Same scheme as the other fields, using Sunday-based numbers 0-6.
            List<int> dows = new List<int>();

            int entryNumber = 1;
            string[] tokens = expression.Split(',');
            foreach (string t in tokens)
            {
                Match m = GetDowsEntryParseRegex().Match(t);

                if (!m.Success)
                {
                    if (tokens.Length == 1)
                        throw new ArgumentException("Invalid days of the week expression \"" + expression + "\".");
                    throw new ArgumentException(
                        $"Invalid days of the week expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }

                int s, e;
                int? i = m.Groups["i"].Success ? int.Parse(m.Groups["i"].Value) : null;

                if (m.Groups["n"].Success)
                {
                    string number = m.Groups["n"].Value;
                    // "*" spans 0-6; "MON-FRI" expands to 1 through 5.
                    s = number == "*" ? 0 : GetDowNumber(number);
                    e = number == "*" || i != null ? 6 : s;
                }
                else if (m.Groups["s"].Success && m.Groups["e"].Success)
                {
                    s = GetDowNumber(m.Groups["s"].Value);
                    e = GetDowNumber(m.Groups["e"].Value);
                    // "FRI-MON" gives 5 > 1 and is rejected, so a range cannot wrap over the
                    // weekend.
                    if (s > e)
                        throw new ArgumentException(
                            $"Invalid days of the week range expression \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");
                }
                else
                    throw new NotSupportedException(
                        $"Unexpected days of the week expression entry \"{t}\". Expression: \"{expression}\", entry #{entryNumber}.");

                // A step of 0 keeps only the start day.
                i ??= 1;
                if (i == 0)
                    dows.Add(s);
                else
                    for (int v = s; v <= e; v += i.Value)
                        dows.Add(v);

                entryNumber++;
            }

            List<int> distinct = new List<int>();
            // Keeps 0-6, merges duplicates and sorts ascending.
            distinct.AddRange(dows
                .Where(p => p >= 0)
                .Where(p => p <= 6)
                .Distinct()
                .Order());
            int[] ints = distinct.ToArray();
            if (ints.Length == 0)
                throw new ArgumentException("Invalid days of the week expression \"" + expression + "\".");
            return ints;
        }

        /// <summary>
        /// Parses days of the week cron expression entries.
        /// </summary>
        /// <param name="expression">The cron expression to parse.</param>
        /// <param name="result">Parsed days of the week.</param>
        /// <returns></returns>
        public static bool TryParseDowsExpression(string expression, [NotNullWhen(true)] out int[]? result)
        {
            // Any failure becomes false with a null result.
            try
            {
                result = ParseDowsExpression(expression);
            }
            catch
            {
                result = null;
            }
            return result != null;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets minutes of the hour cron expression string.
        /// </summary>
        public string MinutesExpression { get; }

        /// <summary>
        /// Gets minutes of the hour.
        /// </summary>
        public int[] Minutes => _minutes;

        /// <summary>
        /// Gets hours of the day cron expression string.
        /// </summary>
        public string HoursExpression { get; }

        /// <summary>
        /// Gets hours of the day numbers.
        /// </summary>
        public int[] Hours => _hours;

        /// <summary>
        /// Gets days of the month cron expression string.
        /// </summary>
        public string DaysExpression { get; }

        /// <summary>
        /// Gets days of the month numbers.
        /// </summary>
        public int[] Days => _days;

        /// <summary>
        /// Gets months of the year cron expression string.
        /// </summary>
        public string MonthsExpression { get; }

        /// <summary>
        /// Gets months of the year numbers.
        /// </summary>
        public int[] Months => _months;

        /// <summary>
        /// Gets days of the week cron expression string.
        /// </summary>
        public string DowsExpression { get; }

        /// <summary>
        /// Gets days of the week numbers.
        /// </summary>
        public int[] Dows => _dows;

        /// <summary>
        /// Gets cron expression string.
        /// </summary>
        public string Expression { get; }

        #endregion

        #region Private members

        /// <summary>
        /// The search covers the starting month plus 1200 later or earlier months, 100 years; an
        /// expression that never matches, such as "0 0 31 2 *", returns null after that scan.
        /// </summary>
        private const int MONTHS_TO_CHECK = 1201;

        /// <summary>
        /// Filled once by the constructor from the parse methods: each is ascending, distinct and
        /// non-empty, and _days may hold 0 and negative L-form offsets.
        /// </summary>
        private readonly int[] _minutes;
        private readonly int[] _hours;
        private readonly int[] _days;
        private readonly int[] _months;
        private readonly int[] _dows;

        /// <summary>
        /// Drops seconds and smaller ticks; the result has Kind Unspecified and is used only for
        /// comparison.
        /// </summary>
        private DateTime TruncateTime(DateTime time) => new(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);

        /// <summary>
        /// DayOfWeek numbers Sunday as 0, the same numbering the parsed day-of-week set uses.
        /// </summary>
        private int DowToInt(DayOfWeek dow) => (int)dow;

        /// <summary>
        /// Takes the first of the next month minus one day: for year 2024, month 2 that is 29
        /// February, so it returns 29.
        /// </summary>
        private int GetMonthDaysCount(int year, int month)
        {
            DateTime thisMonth = new DateTime(year, month, 1);
            DateTime nextMonth = thisMonth.AddMonths(1);
            DateTime lastDayOfThisMonth = nextMonth.AddDays(-1);
            return lastDayOfThisMonth.Day;
        }

        /// <summary>
        /// Returns a new array, ascending as stored or reversed for the backward search.
        /// </summary>
        private int[] GetMinutes(bool descending)
        {
            List<int> minutes = new List<int>();
            if (!descending)
                minutes.AddRange(_minutes);
            else
                minutes.AddRange(_minutes.OrderDescending());
            return minutes.ToArray();
        }

        private int[] GetHours(bool descending)
        {
            List<int> hours = new List<int>();
            if (!descending)
                hours.AddRange(_hours);
            else
                hours.AddRange(_hours.OrderDescending());
            return hours.ToArray();
        }

        /// <summary>
        /// Lists the days of one month that satisfy the month, day-of-month and day-of-week sets
        /// together; an excluded month yields an empty list, which moves the search on. Day d
        /// matches directly or through d minus the month length, which maps the last day to 0 (L)
        /// and the one before to -1 (L1); in a 30-day month L2 selects day 28.
        /// </summary>
        private int[] GetDays(int year, int month, bool descending)
        {
            List<int> days = new List<int>();
            if (_months.Contains(month))
                for (int i = GetMonthDaysCount(year, month), d = 1; d <= i; d++)
                    if (_days.Contains(d) || _days.Contains(d - i))
                    {
                        DateTime day = new DateTime(year, month, d);
                        // The weekday must match too, so "0 0 13 * FRI" only fires on a Friday
                        // that is the 13th.
                        if (_dows.Contains(DowToInt(day.DayOfWeek)))
                            days.Add(d);
                    }

            // The backward search reads days from the latest one down.
            if (descending)
            {
                List<int> desc = new List<int>();
                desc.AddRange(days.OrderDescending());
                return desc.ToArray();
            }

            return days.ToArray();
        }

        /// <summary>
        /// Returns the first allowed hour at or after value, or -1 with false when every allowed
        /// hour is earlier. The array is built on the first call and kept in the caller's variable
        /// for later calls.
        /// </summary>
        private bool TryGetNextHour(int value, out int result, ref int[]? hours)
        {
            hours ??= GetHours(false);
            result = hours.Where(p => p >= value).DefaultIfEmpty(-1).FirstOrDefault();
            return result >= 0;
        }

        /// <summary>
        /// Same as TryGetNextHour for minutes: the first allowed minute at or after value, or -1
        /// with false.
        /// </summary>
        private bool TryGetNextMinute(int value, out int result, ref int[]? minutes)
        {
            minutes ??= GetMinutes(false);
            result = minutes.Where(p => p >= value).DefaultIfEmpty(-1).FirstOrDefault();
            return result >= 0;
        }

        /// <summary>
        /// Returns the first matching day at or after value, or 0 with false; 0 works as the
        /// sentinel because day numbers start at 1. The list is built for the given year and month
        /// on the first call, and the caller resets days to null for each new month.
        /// </summary>
        private bool TryGetNextDay(int value, out int result, ref int year, ref int month, ref int[]? days)
        {
            days ??= GetDays(year, month, false);
            result = days.Where(p => p >= value).DefaultIfEmpty(0).FirstOrDefault();
            return result > 0;
        }

        /// <summary>
        /// The descending array makes the first match the largest allowed hour at or below value,
        /// or -1 with false.
        /// </summary>
        private bool TryGetPreviousHour(int value, out int result, ref int[]? hours)
        {
            hours ??= GetHours(true);
            result = hours.Where(p => p <= value).DefaultIfEmpty(-1).FirstOrDefault();
            return result >= 0;
        }

        /// <summary>
        /// The largest allowed minute at or below value, or -1 with false.
        /// </summary>
        private bool TryGetPreviousMinute(int value, out int result, ref int[]? minutes)
        {
            minutes ??= GetMinutes(true);
            result = minutes.Where(p => p <= value).DefaultIfEmpty(-1).FirstOrDefault();
            return result >= 0;
        }

        /// <summary>
        /// The latest matching day at or below value, or 0 with false when none remain.
        /// </summary>
        private bool TryGetPreviousDay(int value, out int result, ref int year, ref int month, ref int[]? days)
        {
            days ??= GetDays(year, month, true);
            result = days.Where(p => p <= value).DefaultIfEmpty(0).FirstOrDefault();
            return result > 0;
        }

        /// <summary>
        /// Walks forward from afterTime by month, then day, hour and minute, taking the first
        /// allowed value at or after each current position. E.g. "0 12 * * *" from 31 Jan 2024
        /// 23:59:10 starts at 1 Feb 00:00, finds day 1, moves to hour 12 with minute reset to 0,
        /// and returns 1 Feb 12:00. Cancellation ends the loops and yields null.
        /// </summary>
        private DateTime? GetNextInternal(DateTime afterTime, CancellationToken ct)
        {
            // Truncation only removes seconds and ticks, so this holds for every input and the
            // search starts one minute later; 10:05:30 becomes 10:06:30 and only minute 6 is used,
            // so the result is strictly after the input.
            if (TruncateTime(afterTime) <= afterTime)
                afterTime = afterTime.AddMinutes(1);

            int year = afterTime.Year;
            int month = afterTime.Month;
            int day = afterTime.Day;
            int hour = afterTime.Hour;
            int minute = afterTime.Minute;
            // Hours and minutes do not depend on the date, so they are built once per call; days
            // are rebuilt for each month.
            int[]? hours = null;
            int[]? minutes = null;

            for (int i = 0; i < MONTHS_TO_CHECK && !ct.IsCancellationRequested; i++)
            {
                // From the second pass on, advance one month and roll the year over after
                // December.
                if (i != 0) // new month
                {
                    month++;
                    if (month > 12)
                    {
                        month = 1;
                        year++;
                    }
                }

                int[]? days = null;

                // Day starts at afterTime's day in the first month and at 1 afterwards; day <= 31
                // ends the scan of a month once every possible day has been passed.
                while (!ct.IsCancellationRequested && day <= 31 && TryGetNextDay(day, out int d, ref year, ref month, ref days))
                {
                    // On a later day the search starts at 00:00; on the starting day it keeps the
                    // starting hour and minute.
                    if (d != day) // new day
                    {
                        hour = 0;
                        minute = 0;
                    }

                    while (!ct.IsCancellationRequested && hour < 24 && TryGetNextHour(hour, out int h, ref hours))
                    {
                        // A later hour starts at minute 0.
                        if (h != hour) // new hour
                            minute = 0;

                        // The result is built with Kind Unspecified whatever the input's kind.
                        if (TryGetNextMinute(minute, out int m, ref minutes))
                            return new DateTime(year, month, d, h, m, 0, DateTimeKind.Unspecified);
                        minute = 0; // failed to get minute, reset it
                        hour = h + 1; // failed to get minute, reset it's parent hour
                    }

                    // No hour worked on day d, so the next day is searched from 00:00.
                    minute = 0;
                    hour = 0;
                    day = d + 1; // failed to get any day, reset it's parent day
                }

                // The month is exhausted; the next pass starts its first day at 00:00.
                minute = 0;
                hour = 0;
                day = 1; // new day, don't reset month
            }

            return null;
        }

        /// <summary>
        /// Mirrors GetNextInternal backwards: each level takes the largest allowed value at or
        /// below its current position, and a step down starts at the end of that unit (23:59 for a
        /// day, minute 59 for an hour).
        /// </summary>
        private DateTime? GetPreviousInternal(DateTime beforeTime, CancellationToken ct)
        {
            // No second or millisecond precision in cron expression
            if (TruncateTime(beforeTime) == beforeTime) beforeTime = beforeTime.AddSeconds(-1);

            int year = beforeTime.Year;
            int month = beforeTime.Month;
            int day = beforeTime.Day;
            int hour = beforeTime.Hour;
            int minute = beforeTime.Minute;
            int[]? hours = null;
            int[]? minutes = null;

            for (int i = 0; i < MONTHS_TO_CHECK && !ct.IsCancellationRequested; i++)
            {
                if (i != 0) // new month
                {
                    // From the second pass on, step back one month and roll the year back before
                    // January.
                    month--;
                    if (month < 1)
                    {
                        month = 12;
                        year--;
                    }

                    // Limits the starting day to the month's length, e.g. 31 becomes 30 when
                    // moving back into April.
                    day = Math.Min(day, GetMonthDaysCount(year, month));
                }

                int[]? days = null;

                while (!ct.IsCancellationRequested && day > 0 && TryGetPreviousDay(day, out int d, ref year, ref month, ref days))
                {
                    if (d != day) // new day
                    {
                        // On an earlier day the search starts at 23:59.
                        hour = 23;
                        minute = 59;
                    }

                    while (!ct.IsCancellationRequested && hour >= 0 && TryGetPreviousHour(hour, out int h, ref hours))
                    {
                        // An earlier hour starts at minute 59.
                        if (h != hour) // new hour
                            minute = 59;

                        if (TryGetPreviousMinute(minute, out int m, ref minutes))
                            return new DateTime(year, month, d, h, m, 0, DateTimeKind.Unspecified);
                        minute = 59; // failed to get minute, reset it
                        // No allowed minute at or below the current one, so the hour before is
                        // tried from minute 59.
                        hour = h - 1; // failed to get minute, reset it's parent hour
                    }

                    minute = 59;
                    hour = 23;
                    // No hour worked on day d, so the previous day is searched from 23:59.
                    day = d - 1; // failed to get any day, reset it's parent day
                }

                minute = 59;
                hour = 23;
                // Set to 31 and then clamped to the real month length when the next pass begins.
                day = 31; // new day, don't reset month
            }

            return null;
        }

        #endregion

        #region IScheduleTrigger

        /// <summary>
        /// Gets the first matching time occurrence with specified time zone which after to the specified time.
        /// </summary>
        /// <param name="afterTime">The starting time from which to check for the first matching time occurrence.</param>
        /// <param name="timeZone">The time zone to which to apply the time where to check for the first matching time occurrence.</param>
        public DateTime? GetNext(DateTime afterTime, TimeZoneInfo timeZone)
        {
            // A Local value must come with the local zone and a Utc value with the UTC zone; an
            // Unspecified value is accepted with any zone.
            if (afterTime.Kind == DateTimeKind.Local && timeZone != TimeZoneInfo.Local)
                throw new ArgumentException("Local time zone expected for Local datetime kind.", nameof(afterTime));
            if (afterTime.Kind == DateTimeKind.Utc && timeZone != TimeZoneInfo.Utc)
                throw new ArgumentException("UTC time zone expected for Utc datetime kind.", nameof(afterTime));

            DateTime? next = GetNextInternal(afterTime, CancellationToken.None);
            // IsInvalidTime is true for local times skipped by a forward clock change; the search
            // is repeated from past the invalid result until a valid time or null comes back.
            while (next.HasValue && timeZone.IsInvalidTime(next.Value))
                next = GetNextInternal(next.Value.AddMinutes(1), CancellationToken.None);
            return next;
        }

        /// <summary>
        /// Gets the first matching time occurrence with specified time zone which after to the specified time.
        /// </summary>
        /// <param name="afterTime">The starting time from which to check for the first matching time occurrence.</param>
        /// <param name="timeZone">The time zone to which to apply the time where to check for the first matching time occurrence.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        public Task<DateTime?> GetNextAsync(DateTime afterTime, TimeZoneInfo timeZone,
            CancellationToken cancellationToken = default)
        {
            // The argument checks run before Task.Run, so invalid arguments throw from this call
            // rather than fault the returned task.
            if (afterTime.Kind == DateTimeKind.Local && timeZone != TimeZoneInfo.Local)
                throw new ArgumentException("Local time zone expected for Local datetime kind.", nameof(afterTime));
            if (afterTime.Kind == DateTimeKind.Utc && timeZone != TimeZoneInfo.Utc)
                throw new ArgumentException("UTC time zone expected for Utc datetime kind.", nameof(afterTime));

            // Passing the token to Task.Run cancels the task without running it if the token is
            // already cancelled.
            return Task.Run(() =>
            {
                DateTime? next = GetNextInternal(afterTime, cancellationToken);
                // GetNextInternal returns null when cancelled; throwing here separates
                // cancellation from a real "no match" result.
                cancellationToken.ThrowIfCancellationRequested();
                while (next.HasValue && timeZone.IsInvalidTime(next.Value))
                {
                    next = GetNextInternal(next.Value.AddMinutes(1), cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                return next;
            }, cancellationToken);
        }

        /// <summary>
        /// Gets the first matching time occurrence with specified time zone which before to the specified time.
        /// </summary>
        /// <param name="beforeTime">The starting time from which to check for the first matching time occurrence.</param>
        /// <param name="timeZone">The time zone to which to apply the time where to check for the first matching time occurrence.</param>
        public DateTime? GetPrevious(DateTime beforeTime, TimeZoneInfo timeZone)
        {
            // Same kind and zone rules as GetNext.
            if (beforeTime.Kind == DateTimeKind.Local && timeZone != TimeZoneInfo.Local)
                throw new ArgumentException("Local time zone expected for Local datetime kind.", nameof(beforeTime));
            if (beforeTime.Kind == DateTimeKind.Utc && timeZone != TimeZoneInfo.Utc)
                throw new ArgumentException("UTC time zone expected for Utc datetime kind.", nameof(beforeTime));

            DateTime? previous = GetPreviousInternal(beforeTime, CancellationToken.None);
            // Invalid local results are skipped by searching again before them until a valid time
            // or null comes back.
            while (previous.HasValue && timeZone.IsInvalidTime(previous.Value))
                previous = GetPreviousInternal(previous.Value.AddMinutes(-1), CancellationToken.None);
            return previous;
        }

        /// <summary>
        /// Gets the first matching time occurrence with specified time zone which before to the specified time.
        /// </summary>
        /// <param name="beforeTime">The starting time from which to check for the first matching time occurrence.</param>
        /// <param name="timeZone">The time zone to which to apply the time where to check for the first matching time occurrence.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        public Task<DateTime?> GetPreviousAsync(DateTime beforeTime, TimeZoneInfo timeZone,
            CancellationToken cancellationToken = default)
        {
            // The checks run synchronously, before any task is created.
            if (beforeTime.Kind == DateTimeKind.Local && timeZone != TimeZoneInfo.Local)
                throw new ArgumentException("Local time zone expected for Local datetime kind.", nameof(beforeTime));
            if (beforeTime.Kind == DateTimeKind.Utc && timeZone != TimeZoneInfo.Utc)
                throw new ArgumentException("UTC time zone expected for Utc datetime kind.", nameof(beforeTime));

            return Task.Run(() =>
            {
                DateTime? previous = GetPreviousInternal(beforeTime, cancellationToken);
                // A null from a cancelled search becomes OperationCanceledException instead of
                // looking like "no earlier match".
                cancellationToken.ThrowIfCancellationRequested();
                while (previous.HasValue && timeZone.IsInvalidTime(previous.Value))
                {
                    previous = GetPreviousInternal(previous.Value.AddMinutes(-1), cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                return previous;
            }, cancellationToken);
        }

        #endregion
    }
}
