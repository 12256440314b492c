/*
 * Holds a job's active window and the schedule JSON text that SetRunDate parses.
 */
namespace MeldaRo.ReportEngine.Birt.Utility
{
    public class ScheduledJobConfig
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string ScheduleData { get; set; }
    }
}
