/*
 * Handles HTTP DELETE requests at Report/Delete by reading the report id from form data, passing
 * it to the injected service's DeleteReport and answering 200 with "Deleted".
 */
using System;
using Microsoft.AspNetCore.Mvc;
using TelreNix.DAC.Interface;
using MeldaRo.Entities;

namespace MeldaRo.WebApi.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class ReportController : ControllerBase
    {
        private IReportService _reportService;

        public ReportController(IReportService reportService)
        {
            _reportService = reportService;
        }

        [HttpDelete("[action]")]
        public IActionResult Delete([FromForm] string reportId)
        {
            try
            {
                // Null and empty ids stop here with a 400-coded exception, so the service is never
                // called without an id.
                if (string.IsNullOrEmpty(reportId))
                {
                    throw new CustomExeption(400, "Report Id is missing");
                }
                _reportService.DeleteReport(reportId);
                return StatusCode(200, "Deleted");
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
