/*
 * Parses a job's schedule JSON and walks dates forward to find its next monthly run. SetRunDate
 * reads interval as the month step; an offset property selects a day-of-month rule, otherwise day
 * and dayNumber pick a plain day, the nth or last weekday, weekend day or named weekday. The three
 * private helpers share one contract: they find the target day in the given date's month as a
 * zero-based index from the 1st and return its distance from the given day, which SetRunDate adds
 * to its candidate. SetRunDate then steps by the interval, re-deriving the target in each new
 * month, until the candidate is later than currentTime, keeping StartTime's hour and minute.
 */
using Newtonsoft.Json;

namespace MeldaRo.ReportEngine.Birt.Utility
{
    /// <summary>
    /// Computes the next monthly run date from a job's start time, schedule JSON and the current
    /// time; the weekday and weekend helpers number days Sunday=1 to Saturday=7 (DayOfWeek + 1).
    /// </summary>
    public static class MonthlyNextRunDate
    {
        /// <summary>
        /// Returns the day difference from startTime's day to the dayNum-th Monday-to-Friday day of
        /// startTime's month, or for LAST to day dayNum, pulled back to Friday when that day is a
        /// weekend.
        /// </summary>
        private static int GetNextWeekDayDiff(DateTime startTime, int dayNum, int currWeekDay, MonthlyDayNumber dayNumberOption)
        {
            DateTime tempDate = startTime.Date;

            int startDay = tempDate.Day;
            // Moves to the 1st of the month so both the scan and the LAST jump count from day 1.
            tempDate = tempDate.AddDays(1 - tempDate.Day);

            int currentMonth = tempDate.Month;

            int nextRunDay = 0;

            if (MonthlyDayNumber.LAST == dayNumberOption)
            {
                // tempDate.Day is 1 here, so nextRunDay becomes dayNum - 1, the zero-based index
                // of day dayNum.
                nextRunDay = dayNum - tempDate.Day;
                tempDate = tempDate.AddDays(nextRunDay);
                currWeekDay = (int)tempDate.DayOfWeek + 1;
            }
            else
            {
                // Counts down once per Monday-to-Friday day; nextRunDay stops growing on the day
                // the count reaches zero, so it ends as that day's zero-based index. Example: a
                // month starting on Saturday with dayNum 1 passes Saturday and Sunday (index 2)
                // and matches Monday the 3rd. The scan also stops at month end if too few weekdays
                // exist.
                while (dayNum > 0 && currentMonth == tempDate.Month)
                {
                    currWeekDay = (int)tempDate.DayOfWeek + 1;
                    if (currWeekDay > 1 && currWeekDay < 7)
                    {
                        dayNum--;
                    }

                    if (dayNum > 0)
                    {
                        nextRunDay++;
                    }

                    tempDate = tempDate.AddDays(1);
                }
            }

            // reset the days if we hit a weekend day
            if (currWeekDay == 1)
            {
                // Sunday steps back two days and Saturday one, both landing on the Friday before.
                nextRunDay = nextRunDay - 2;
            }
            else if (currWeekDay == 7)
            {
                nextRunDay--;
            }

            // Converts the index to a difference from startDay: index 2 (day 3) with startDay 10
            // gives -7, so a negative result means the target is earlier in the month than
            // startTime.
            return nextRunDay - startDay + 1;
        }

        /// <summary>
        /// Same contract as GetNextWeekDayDiff but counting Saturdays and Sundays; a result that
        /// lands on Monday through Friday is moved back toward the preceding Sunday.
        /// </summary>
        private static int GetNextWeekendDayDifference(DateTime startTime, int dayNum, int currWeekDay, MonthlyDayNumber dayNumberOption)
        {
            DateTime tempDate = startTime.Date;
            int nextRunDay = 0;

            int startDay = tempDate.Day;
            tempDate = tempDate.AddDays(1 - tempDate.Day);
            int currentMonth = tempDate.Month;

            if (MonthlyDayNumber.LAST == dayNumberOption)
            {
                nextRunDay = dayNum - tempDate.Day;
                tempDate = tempDate.AddDays(nextRunDay);
                currWeekDay = (int)tempDate.DayOfWeek + 1;
            }
            else
            {
                // Example: a month starting on Wednesday with dayNum 2 advances the index through
                // Wednesday to Friday, counts Saturday the 4th, and matches Sunday the 5th at
                // index 4.
                while (dayNum > 0 && currentMonth == tempDate.Month)
                {
                    currWeekDay = (int)tempDate.DayOfWeek + 1; // currWeekDay: Sunday=1,Monday=2,Tuesday=3....Saturday=7

                    if (currWeekDay == 1)
                    {
                        dayNum--;
                        if (dayNum > 0)
                        {
                            // Adding six keeps the index in step with the six-day jump below, so
                            // it still equals tempDate's zero-based day.
                            nextRunDay = nextRunDay + 6;
                        }

                        // After a Sunday match the scan jumps six days ahead, to the next
                        // Saturday.
                        tempDate = tempDate.AddDays(6);
                        continue;
                    }

                    if (currWeekDay == 7)
                    {
                        dayNum--;
                    }
                    if (dayNum > 0)
                    {
                        nextRunDay++;
                    }
                    tempDate = tempDate.AddDays(1);
                }
            }

            // Pulls the index back by currWeekDay - 1 days when the final day is Monday through
            // Friday.
            if (currWeekDay > 1 && currWeekDay < 7)
            {
                // Example: a final day on Thursday (5) drops four days, to the Sunday before it.
                nextRunDay = nextRunDay - (currWeekDay - 1);
            }

            // Same conversion as in GetNextWeekDayDiff: zero-based index minus startDay plus one.
            return nextRunDay - startDay + 1;
        }

        /// <summary>
        /// Finds the dayNum-th day whose DayOfWeek value (Sunday=0) equals dayOption's integer
        /// value, or for LAST the last such day on or before day dayNum, and returns its distance
        /// from startTime's day.
        /// </summary>
        private static int GetNextDayDifference(DateTime startTime, int dayNum, int currWeekDay, MonthlyDayNumber dayNumberOption, MonthlyDayOption dayOption)
        {
            DateTime tempDate = startTime.Date;
            int nextRunDay = 0;

            int startDay = tempDate.Day;
            tempDate = tempDate.AddDays(1 - tempDate.Day);
            currWeekDay = (int)tempDate.DayOfWeek;

            int currentMonth = tempDate.Month;
            int findDay = (int)dayOption;

            if (MonthlyDayNumber.LAST == dayNumberOption)
            {
                nextRunDay = dayNum - tempDate.Day;
                tempDate = tempDate.AddDays(nextRunDay);
                currWeekDay = (int)tempDate.DayOfWeek;
            }
            else
            {
                while (dayNum > 0 && currentMonth == tempDate.Month)
                {
                    currWeekDay = (int)tempDate.DayOfWeek; // currWeekDay: Sunday=0,Monday=1,Tuesday=2....Saturday=6

                    if (currWeekDay == findDay)
                    {
                        dayNum--;
                    }

                    if (dayNum > 0)
                    {
                        nextRunDay++;
                    }

                    tempDate = tempDate.AddDays(1);
                }
            }

            if (currWeekDay != findDay)
            {
                // Steps back to the most recent findDay: a final day on Tuesday (2) with findDay 5
                // goes back 2 + 7 - 5 = 4 days to Friday. In the counting path a match leaves
                // currWeekDay equal to findDay, so this step is skipped.
                nextRunDay = currWeekDay >= findDay ? nextRunDay - (currWeekDay - findDay) : nextRunDay - (currWeekDay + 7 - findDay);
            }
            return nextRunDay - startDay + 1;
        }

        /// <summary>
        /// Whole calendar days from d1 to d2 with times ignored; the result is negative when d2 is
        /// earlier.
        /// </summary>
        public static int DaysBetween(DateTime d1, DateTime d2)
        {
            return (int)(d2.Date - d1.Date).TotalDays;
        }

        /// <summary>
        /// Returns the next run for config's schedule, built on StartTime's date, hour and minute;
        /// runDate supplies only the reference day and month length that the offset path measures
        /// from.
        /// </summary>
        public static DateTime SetRunDate(ScheduledJobConfig config, DateTime runDate, DateTime currentTime)
        {
            DateTime nextRunDate = config.StartTime;

            DateTime tempDate = runDate.Date;
            int startDay = tempDate.Day;
            int monthDateDiff = 0;

            int maxDay = DateTime.DaysInMonth(tempDate.Year, tempDate.Month);
            int offset = 0;
            int monthOffset = 1;
            bool isNewSchedule = false;

            // Empty placeholder until the JSON parses; parse or member-binding errors are caught
            // below, leaving monthOffset at 1 and isNewSchedule false for anything not yet set.
            dynamic scheduleData = new { };

            try
            {
                scheduleData = JsonConvert.DeserializeObject(config.ScheduleData);
                monthOffset = scheduleData.interval;
                // Only the presence of offset matters here; its value is read later, in the chosen
                // branch.
                if (scheduleData.offset != null)
                {
                    isNewSchedule = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }


            // '0' Sunday, '1' Monday, '2' Tuesday, '3' Wednesday, '4' Thursday, '5' Friday, '6' Saturday
            DateTime tempStartTime = nextRunDate.Date;
            tempStartTime = tempStartTime.AddHours(nextRunDate.Hour);
            // Seconds and smaller units of StartTime are dropped, so every result falls on a whole
            // minute.
            DateTime startDateTime = tempStartTime.AddMinutes(nextRunDate.Minute); // startTime

            DateTime newStartTime = startDateTime;
            int nextRunHours = newStartTime.Hour;
            int nextRunMinutes = newStartTime.Minute;



            if (isNewSchedule) // get the next date from start date
            {
                if (monthOffset > 1) // check intervals and add days if necessary
                {
                    offset = scheduleData.offset;

                    // current date based on start date set by user
                    if (currentTime != DateTime.MinValue &&
                        currentTime < config.StartTime &&
                        currentTime < config.EndTime)
                    {
                        // subtract to find the month day start time. then find the diff between the day
                        if (offset < startDay)
                        {
                            // Before the job starts, an offset earlier than runDate's day pushes
                            // the run a full interval out. Example: start Jan 20, runDate day 20,
                            // offset 5, interval 3 gives Apr 20, then Apr 5.
                            newStartTime = newStartTime.AddMonths(monthOffset);
                        }

                        // Moves to the offset day, clamped to the month's length, so offset 31 in
                        // April gives April 30.
                        newStartTime = newStartTime.AddDays(Math.Min(offset, DateTime.DaysInMonth(newStartTime.Year, newStartTime.Month)) - newStartTime.Day);
                        return newStartTime;
                    }

                    tempStartTime = newStartTime.Date;
                    newStartTime = tempStartTime.AddHours(nextRunHours);
                    newStartTime = newStartTime.AddMinutes(nextRunMinutes);

                    startDay = newStartTime.Day;

                    // Days from the start day to the next offset day: with start day 20, offset 5
                    // and a 31-day maxDay this is 5 + 11 = 16, landing on the 5th of the following
                    // month.
                    monthDateDiff = offset >= startDay ?
                        (offset - startDay) :
                        offset + (maxDay - startDay);

                    // Once StartTime is before currentTime, the diff turns negative, placing the
                    // candidate on the offset day of the start month; the loop below then moves it
                    // past currentTime.
                    if (offset < startDay && nextRunDate < currentTime)
                    {
                        monthDateDiff = offset - startDay;
                    }

                    tempStartTime = startDateTime.Date;
                    tempStartTime = tempStartTime.AddHours(nextRunHours);
                    runDate = tempStartTime.AddMinutes(nextRunMinutes);

                    runDate = runDate.AddDays(monthDateDiff);

                    // Steps forward by whole intervals until the run is strictly after
                    // currentTime; an equal time also advances. Each step lands on the offset
                    // day, or on the last day of a shorter month.
                    while (DateTime.Compare(runDate, currentTime) <= 0)
                    {
                        runDate = runDate.AddMonths(monthOffset);
                        runDate = runDate.AddDays(Math.Min(offset, DateTime.DaysInMonth(runDate.Year, runDate.Month)) - runDate.Day);
                    }
                }
                else
                {
                    offset = scheduleData.offset;
                    // Here startDay is still runDate's day from the top of the method, while the
                    // diff is added to startDateTime below.
                    monthDateDiff = offset >= startDay ?
                        (offset - startDay) :
                        offset + (maxDay - startDay);


                    tempStartTime = startDateTime.Date;
                    tempStartTime = tempStartTime.AddHours(nextRunHours);
                    runDate = tempStartTime.AddMinutes(nextRunMinutes);

                    runDate = runDate.AddDays(monthDateDiff);

                    // Same advance as in the multi-month branch; with interval 1 and offset 31 the
                    // runs fall on Jan 31, Feb 28 or 29, Mar 31 and so on.
                    while (DateTime.Compare(runDate, currentTime) <= 0)
                    {
                        runDate = runDate.AddMonths(monthOffset);
                        runDate = runDate.AddDays(Math.Min(offset, DateTime.DaysInMonth(runDate.Year, runDate.Month)) - runDate.Day);
                    }
                }
            }
            else
            {
                // Weekday-style schedules count from the start date and time only; runDate's
                // incoming value is discarded.
                runDate = startDateTime;

                startDay = runDate.Day;
                maxDay = DateTime.DaysInMonth(runDate.Year, runDate.Month);

                // Enum.Parse accepts the number's text and yields the enum value with that number.
                int dayValue = scheduleData.day;
                MonthlyDayOption monthlyDayOptions = (MonthlyDayOption)Enum.Parse(typeof(MonthlyDayOption), dayValue.ToString());
                int dayNumberValue = scheduleData.dayNumber;
                MonthlyDayNumber dayNumberOptions = (MonthlyDayNumber)Enum.Parse(typeof(MonthlyDayNumber), dayNumberValue.ToString());
                int dayNumberIndex = (int)dayNumberOptions;
                // LAST is replaced by the start month's length so the helpers target the final day.
                if (MonthlyDayNumber.LAST == dayNumberOptions)
                {
                    dayNumberIndex = maxDay;
                }

                int currentWeekDay = (int)runDate.DayOfWeek; //Sunday,Monday,Tuesday....Saturday

                switch (monthlyDayOptions)
                {
                    case MonthlyDayOption.DAY:
                        // dayNumberIndex is a day of the month here: start day 25, target 10 and a
                        // 30-day month give 10 + 5 = 15 days ahead, the 10th of the next month.
                        monthDateDiff = dayNumberIndex >= startDay ?
                        (dayNumberIndex - startDay) :
                        dayNumberIndex + (maxDay - startDay);

                        runDate = runDate.AddDays(monthDateDiff);

                        tempDate = runDate;
                        if (currentTime != DateTime.MinValue &&
                            currentTime < config.StartTime &&
                            currentTime < config.EndTime)
                        {
                            // When currentTime precedes the start, the first candidate is pushed
                            // one interval further.
                            runDate = runDate.AddMonths(monthOffset);
                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                // For LAST, one more month and then minus the day count lands on
                                // the last day of the intended month: Jan 31 plus one month is Feb
                                // 28, plus one more is Mar 28, and minus 28 days is Feb 28.
                                runDate = runDate.AddMonths(1);
                                runDate = runDate.AddDays(-runDate.Day);
                            }
                            tempDate = runDate;
                        }

                        // tempDate mirrors runDate, so this compares full date and time; a
                        // candidate equal to currentTime still advances.
                        while (tempDate.CompareTo(currentTime) <= 0)
                        {
                            runDate = runDate.AddMonths(monthOffset);
                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                runDate = runDate.AddMonths(1);
                                runDate = runDate.AddDays(-runDate.Day);
                            }
                            tempDate = runDate;
                        }
                        break;

                    case MonthlyDayOption.WEEKDAY:
                        // The helper receives StartTime but uses only its date, so the difference
                        // is measured from the start day and applied to startDateTime.
                        monthDateDiff = GetNextWeekDayDiff(nextRunDate, dayNumberIndex, currentWeekDay, dayNumberOptions);

                        var prevDay = runDate.Day;
                        runDate = runDate.AddDays(monthDateDiff);

                        var nextDay = runDate.Day;
                        tempDate = runDate;
                        if (currentTime != DateTime.MinValue &&
                            currentTime < config.StartTime &&
                            currentTime < config.EndTime)
                        {
                            // need to make sure ex. '11/1/2020 -> 11/30/2020 == '11/1/2020 -> 12/1/2020'
                            runDate = runDate.AddDays(-runDate.Day + 1);

                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                dayNumberIndex = DateTime.DaysInMonth(runDate.Year, runDate.Month);
                            }

                            // nextDay below prevDay means the target fell before the start day in
                            // the start month, so before the job starts the run moves a full
                            // interval ahead.
                            if (nextDay < prevDay)
                            {
                                runDate = runDate.AddMonths(monthOffset);
                            }

                            currentWeekDay = (int)runDate.DayOfWeek;
                            // runDate is on the 1st here, so the helper's result is the plain
                            // zero-based index; for example, 2 moves to the 3rd.
                            monthDateDiff = GetNextWeekDayDiff(runDate, dayNumberIndex, currentWeekDay, dayNumberOptions);

                            runDate = runDate.AddDays(monthDateDiff);
                            tempDate = runDate;
                        }

                        // Each pass snaps to the 1st, steps monthOffset months, refreshes LAST's
                        // day count for the new month and re-derives the weekday target there.
                        while (tempDate.CompareTo(currentTime) <= 0)
                        {
                            runDate = runDate.AddDays(-runDate.Day + 1);
                            runDate = runDate.AddMonths(monthOffset);

                            currentWeekDay = (int)runDate.DayOfWeek;

                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                dayNumberIndex = DateTime.DaysInMonth(runDate.Year, runDate.Month);
                            }

                            monthDateDiff = GetNextWeekDayDiff(runDate, dayNumberIndex, currentWeekDay, dayNumberOptions);

                            runDate = runDate.AddDays(monthDateDiff);
                            tempDate = runDate;
                        }
                        break;

                    case MonthlyDayOption.WEEKENDDAY:
                        // Same flow as the WEEKDAY case, using the weekend-day helper.
                        monthDateDiff = GetNextWeekendDayDifference(nextRunDate, dayNumberIndex, currentWeekDay, dayNumberOptions);

                        prevDay = runDate.Day;
                        runDate = runDate.AddDays(monthDateDiff);
                        nextDay = runDate.Day;
                        tempDate = runDate;
                        if (currentTime != DateTime.MinValue &&
                            currentTime < config.StartTime &&
                            currentTime < config.EndTime)
                        {
                            // need to make sure ex. '11/1/2020 -> 11/30/2020 == '11/1/2020 -> 12/1/2020'
                            runDate = runDate.AddDays(-runDate.Day + 1);

                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                dayNumberIndex = DateTime.DaysInMonth(runDate.Year, runDate.Month);
                            }

                            if (nextDay < prevDay)
                            {
                                runDate = runDate.AddMonths(monthOffset);
                            }

                            currentWeekDay = (int)runDate.DayOfWeek;
                            monthDateDiff = GetNextWeekendDayDifference(runDate, dayNumberIndex, currentWeekDay, dayNumberOptions);

                            runDate = runDate.AddDays(monthDateDiff);
                            tempDate = runDate;
                        }

                        while (tempDate.CompareTo(currentTime) <= 0)
                        {
                            runDate = runDate.AddDays(-runDate.Day + 1);
                            runDate = runDate.AddMonths(monthOffset);

                            currentWeekDay = (int)runDate.DayOfWeek;

                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                dayNumberIndex = DateTime.DaysInMonth(runDate.Year, runDate.Month);
                            }
                            monthDateDiff = GetNextWeekendDayDifference(runDate, dayNumberIndex, currentWeekDay, dayNumberOptions);

                            runDate = runDate.AddDays(monthDateDiff);
                            tempDate = runDate;
                        }
                        break;

                    default:
                        // Any other MonthlyDayOption value is treated as a weekday number and
                        // matched against DayOfWeek by GetNextDayDifference.
                        monthDateDiff = GetNextDayDifference(nextRunDate, dayNumberIndex, currentWeekDay, dayNumberOptions, monthlyDayOptions);

                        prevDay = runDate.Day;
                        runDate = runDate.AddDays(monthDateDiff);
                        nextDay = runDate.Day;
                        tempDate = runDate;
                        if (currentTime != DateTime.MinValue &&
                            currentTime < config.StartTime &&
                            currentTime < config.EndTime)
                        {
                            // need to make sure ex. '11/1/2020 -> 11/30/2020 == '11/1/2020 -> 12/1/2020'
                            runDate = runDate.AddDays(-runDate.Day + 1);

                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                dayNumberIndex = DateTime.DaysInMonth(runDate.Year, runDate.Month);
                            }

                            if (nextDay < prevDay)
                            {
                                runDate = runDate.AddMonths(monthOffset);
                            }

                            currentWeekDay = (int)runDate.DayOfWeek;
                            monthDateDiff = GetNextDayDifference(runDate, dayNumberIndex, currentWeekDay, dayNumberOptions, monthlyDayOptions);

                            runDate = runDate.AddDays(monthDateDiff);
                            tempDate = runDate;
                        }

                        while (tempDate.CompareTo(currentTime) <= 0)
                        {
                            runDate = runDate.AddDays(-runDate.Day + 1);
                            runDate = runDate.AddMonths(monthOffset);

                            currentWeekDay = (int)runDate.DayOfWeek;

                            if (MonthlyDayNumber.LAST == dayNumberOptions)
                            {
                                dayNumberIndex = DateTime.DaysInMonth(runDate.Year, runDate.Month);
                            }

                            monthDateDiff = GetNextDayDifference(runDate, dayNumberIndex, currentWeekDay, dayNumberOptions, monthlyDayOptions);

                            runDate = runDate.AddDays(monthDateDiff);
                            tempDate = runDate;
                        }
                        break;
                }
            }

            // Reached by every path except the early return in the offset branch.
            return runDate;
        }
    }
}
