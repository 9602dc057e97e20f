/*
 * Decides whether a moment matches a cron schedule. parse splits the text on whitespace and picks
 * the five- or six-field constructor, and that constructor turns each field into a list of allowed
 * numbers through getNumberSet. isTriggered then checks each part of a time against those lists.
 * It also remembers the formatted time of its last match, so repeated calls within the same
 * minute, or second, fire at most once.
 */
using System.Linq;

namespace SyriRel 
{
    /// <summary>
    /// Tool for matching something against the crontab format and determinging a match.
    /// </summary>
    public class Cron
    {
        /// <summary>
        /// Each list holds the allowed values for one time part. Ranges and single numbers are
        /// added as written, without being checked against min and max, and duplicates can appear.
        /// </summary>
        protected System.Collections.Generic.List<int> minutes;
        protected System.Collections.Generic.List<int> hours;
        protected System.Collections.Generic.List<int> dayOfMonth;
        protected System.Collections.Generic.List<int> month;
        protected System.Collections.Generic.List<int> dayOfWeek;
        protected System.Collections.Generic.List<int> seconds;
        /// <summary>
        /// Formatted time of the last match. It stays empty until the first match and is compared
        /// with the current key to block a second fire in the same period.
        /// </summary>
        private string lastAction = "";
        // a five-field cron triggers once a minute, a six-field one once a second
        private string triggerFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Five-field form: seconds allow every value from 0 to 59, and with the minute-level key
        /// the first call in a matching minute fires.
        /// </summary>
        public Cron(string minutesString, string hoursString, string dayOfMonthString, string monthString, string dayOfWeekString)
        {
            minutes = getNumberSet(0, 59, minutesString);
            hours = getNumberSet(0, 23, hoursString);
            dayOfMonth = getNumberSet(1, 31, dayOfMonthString);
            month = getNumberSet(1, 12, monthString);
            dayOfWeek = getNumberSet(0, 7, dayOfWeekString);
            seconds = getNumberSet(0, 59, "*");
            triggerFormat = "yyyyMMddHHmm";
        }

        /// <summary>
        /// Six-field form: seconds are the last field and the key keeps seconds, so each matching
        /// second can fire once.
        /// </summary>
        public Cron(string minutesString, string hoursString, string dayOfMonthString, string monthString, string dayOfWeekString, string secondsString)
        {
            minutes = getNumberSet(0, 59, minutesString);
            hours = getNumberSet(0, 23, hoursString);
            dayOfMonth = getNumberSet(1, 31, dayOfMonthString);
            month = getNumberSet(1, 12, monthString);
            dayOfWeek = getNumberSet(0, 7, dayOfWeekString);
            seconds = getNumberSet(0, 59, secondsString);
        }

        /// <summary>
        /// Maps DayOfWeek to cron numbering, with Sunday as 0 through Saturday as 6. A 7 meaning
        /// Sunday is handled in isTriggered.
        /// </summary>
        protected int convertDayOfWeek(System.DateTime dt)
        {
            switch (dt.DayOfWeek)
            {
                case System.DayOfWeek.Sunday: // Sunday
                    return 0;
                case System.DayOfWeek.Monday: // Monday
                    return 1;
                case System.DayOfWeek.Tuesday: // Tuesday
                    return 2;
                case System.DayOfWeek.Wednesday: // Wednesday
                    return 3;
                case System.DayOfWeek.Thursday: // Thursday
                    return 4;
                case System.DayOfWeek.Friday: // Friday
                    return 5;
                case System.DayOfWeek.Saturday: // Saturday
                    return 6;
            }
            return 0;
        }

        /// <summary>
        /// Test current time to determine a match or not.
        /// </summary>
        /// <returns>Is it a match?</returns>
        public bool isTriggered()
        {
            return isTriggered(System.DateTime.Now);
        }

        /// <summary>
        /// Test any DateTime instance to determine a match or not.
        /// </summary>
        /// <param name="dt">Date to test.</param>
        /// <returns>Is it a match?</returns>
        public bool isTriggered(System.DateTime dt)
        {
            // Key for the current period, precise to the minute with five fields or to the second
            // with six.
            string currentTrigger = dt.ToString(triggerFormat);

            // NOTE: This gets around possible race conditions and cron being called repeatedly.
            if (currentTrigger == lastAction) return false;

            Debug.writeLine("Cron Test: " + currentTrigger, ErrorLevel.Information);            

            // All six parts must match. Day of week matches either its 0–6 number or, on a Sunday,
            // a 7 in the set, so both 0 and 7 mean Sunday.
            if (inSet(minutes, dt.Minute) &&
                inSet(hours, dt.Hour) &&
                inSet(dayOfMonth, dt.Day) &&
                inSet(month, dt.Month) &&
                (inSet(dayOfWeek, convertDayOfWeek(dt)) || (dt.DayOfWeek == System.DayOfWeek.Sunday && inSet(dayOfWeek, 7))) &&
                inSet(seconds, dt.Second)
            )
            {
                // Recorded only on a match, so calls that do not match never block a later match
                // in the same period.
                lastAction = currentTrigger;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats a list as "(0, 15, 30)" for the log line in inSet. An empty list gives "()".
        /// </summary>
        protected string getSet(System.Collections.Generic.List<int> set)
        {
            string output = "";
            int i = 0;
            while (i < set.Count)
            {
                if (i != 0)
                {
                    output += ", ";
                }
                output += set[i];
                i++;
            }
            return "(" + output + ")";
        }

        protected bool inSet(System.Collections.Generic.List<int> set, int number)
        {
            Debug.writeLine("Number: " + number + " in " + getSet(set), 
                ErrorLevel.Information);
            return set.Contains(number);
        }

        /// <summary>
        /// Comma-separated options are parsed one by one and their values appended. An optional
        /// "/n" step is split off first, and the rest is read as an "a-b" range, "*" for the whole
        /// min..max range, or a single number. int.Parse throws on text that is not a number.
        /// </summary>
        protected System.Collections.Generic.List<int> getNumberSet(int min, int max, string cronString)
        {
            System.Collections.Generic.List<int> final = 
                new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<string> options = 
                cronString.Split(',').ToList();
            foreach (string option in options)
            {
                string workingOption = option.Trim();

                int interval = workingOption.IndexOf('/');
                bool hasInterval = interval != -1;
                int intervalValue = 1;
                if (hasInterval)
                {
                    intervalValue = int.Parse(workingOption.Substring(interval + 1));
                    workingOption = workingOption.Substring(0, interval);
                }

                int contains = workingOption.IndexOf('-');
                bool hasContains = contains != -1;
                if (hasContains)
                {
                    int _min = int.Parse(workingOption.Substring(0, contains).Trim());
                    int _max = int.Parse(workingOption.Substring(contains + 1).Trim());
                    for(int i = _min; i <= _max; i++)
                    {
                        if (hasInterval)
                        {
                            // Steps count from the range start, so "10-20/5" gives 10, 15 and 20.
                            if ((i - _min) % intervalValue == 0) final.Add(i);
                        }
                        else
                        {
                            final.Add(i);
                        }
                    }
                }
                else if (workingOption.Trim() == "*")
                {
                    for(int i = min; i <= max; i++)
                    {
                        if ((i - min) % intervalValue == 0) final.Add(i);
                    }
                }
                else
                {
                    final.Add(int.Parse(workingOption.Trim()));
                }
            }
            return final;
        }

        /// <summary>
        /// Interpret the cron string and build a Cron class instance which represents it.
        /// </summary>
        /// <param name="cronString">Standard Cron String: http://en.wikipedia.org/wiki/Cron#CRON_expression</param>
        /// <returns>Cron class instance for which you can test</returns>
        public static Cron parse(string cronString)
        {
            // Runs of spaces and tabs count as one separator, so extra whitespace does not change
            // the field count.
            System.Collections.Generic.List<string> fields = cronString.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            if (fields.Count == 5)
                return new Cron(fields[0], fields[1], fields[2], fields[3], fields[4]);
            if (fields.Count == 6)
                return new Cron(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]);
            // Any other field count gives null rather than an exception, so callers must check the
            // result.
            return null;
        }
    }    
}
