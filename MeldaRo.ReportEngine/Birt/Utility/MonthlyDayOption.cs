/*
 * Enum of three options, DAY, WEEKDAY and WEEKENDDAY, numbered 0 to 2.
 */
namespace MeldaRo.ReportEngine.Birt.Utility
{
    public enum MonthlyDayOption
    {
        DAY = 0,
        WEEKDAY = 1,
        WEEKENDDAY = 2
    }
}
