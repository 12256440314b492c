/*
 * Declares two report-generation calls: on demand from a job-data dictionary, or by job ID and
 * trigger type.
 */
using System.Collections.Generic;
using MeldaRo.Entities;

namespace MeldaRo.ReportEngine.Birt.Service
{
    public interface IReportService
    {
        void generateOnDemandReport(Dictionary<string, string> jobData);
        void generateReport(string jobID, string triggerType);
    }
}
