/*
 * Declares saving a generated report name from job data, returning a long value.
 */
using System.Collections.Generic;
using MeldaRo.Entities.DbModels;
using MeldaRo.Entities;

namespace MeldaRo.ReportEngine.Birt.Service
{
    public interface IRepositoryService
    {
        long SaveGeneratedReportName(Dictionary<string, string> jobData);
    }
}
