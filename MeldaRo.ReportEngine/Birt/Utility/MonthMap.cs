/*
 * Returns a new month-to-day-count table keyed 1 to 12 on each call; February is always 28,
 * whatever the year.
 */
namespace MeldaRo.ReportEngine.Birt.Utility
{
    public static class MonthMap
    {
        /// <summary>
        /// Because each call builds a fresh dictionary, a caller can change its copy without
        /// touching anyone else's.
        /// </summary>
        public static Dictionary<int, int> GetMonthMap()
        {
            return new Dictionary<int, int>
            {
                { 1, 31 },
                { 2, 28 },
                { 3, 31 },
                { 4, 30 },
                { 5, 31 },
                { 6, 30 },
                { 7, 31 },
                { 8, 31 },
                { 9, 30 },
                { 10, 31 },
                { 11, 30 },
                { 12, 31 }
            };
        }
    }
}
