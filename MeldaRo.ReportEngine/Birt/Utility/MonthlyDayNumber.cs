/*
 * Enum with a single member, LAST, whose value is -1.
 */
namespace MeldaRo.ReportEngine.Birt.Utility
{
    public enum MonthlyDayNumber
    {
        LAST = -1
    }
}
