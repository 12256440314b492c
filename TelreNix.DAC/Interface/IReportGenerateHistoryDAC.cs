/*
 * Contract for saving a report generation record and returning its new id.
 */
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    public interface IReportGenerateHistoryDAC
    {
        public long saveReportGenerationHistory(ReportGenerateHistory reportGenHistory);
    }
}
