using System.Collections.Generic;
using ValnoVik.DAC.Context;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class StorageConfigDAC : IStorageConfigDAC
    {
        private ReportDbContext _dbContext;

        public StorageConfigDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        /// <summary>
        /// The output root of the one storage row, the same one ReportService.GetStorageConfig reads.
        /// </summary>
        public string getReportOutputPath()
        {
            // Single throws when the table has no rows or more than one, so exactly one storage
            // row must exist.
            return _dbContext.StorageConfig.Single().ReportsOutputPath;
        }

        public List<StorageConfig> getStorageConfigsByStatus(bool status)
        {
            // Matches status exactly and gives an empty list when no row matches.
            return _dbContext.StorageConfig.Where(x => x.status == status).ToList();
        }
    }
}
