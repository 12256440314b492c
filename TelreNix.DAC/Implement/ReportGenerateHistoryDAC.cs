/*
 * Inserts a ReportGenerateHistory row and returns its id.
 */
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using ValnoVik.DAC.Context;

namespace TelreNix.DAC.Implement
{
    public class ReportGenerateHistoryDAC : IReportGenerateHistoryDAC
    {
        private ReportDbContext _dbContext;

        public ReportGenerateHistoryDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        public long saveReportGenerationHistory(ReportGenerateHistory reportGenHistory)
        {
            _dbContext.ReportGenerateHistory.Add(reportGenHistory);
            _dbContext.SaveChanges();
            // Id is read after SaveChanges, so the caller gets the key the database generates on
            // insert.
            return reportGenHistory.Id;
        }
    }
}
