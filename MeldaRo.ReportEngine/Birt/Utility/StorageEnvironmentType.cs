/*
 * Implements IStorageEnvironmentType and keeps the report service passed to its constructor in a
 * read-only field for the instance's lifetime.
 */
using TelreNix.DAC.Interface;

namespace MeldaRo.ReportEngine.Birt.Utility
{
    public class StorageEnvironmentType: IStorageEnvironmentType
    {
        private readonly IReportService _dbReportService = null;

        public StorageEnvironmentType(IReportService dbReportService)
        {
            _dbReportService = dbReportService;
        }
    }
}
