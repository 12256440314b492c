using MeldaRo.Entities.Interface;

namespace MeldaRo.ReportEngine.Helpers
{
    /// <summary>
    /// Writes the engine's log lines to the console, stamped with the time.
    /// </summary>
    public class CustomLogger : ICustomLogger
    {
        public void Info(string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
        }
    }
}
