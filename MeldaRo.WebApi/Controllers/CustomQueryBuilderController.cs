/*
 * Exposes the DevExpress query builder endpoints through a controller that hands the injected
 * query builder service straight to its base class.
 */
using DevExpress.AspNetCore.Reporting.QueryBuilder;
using DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services;
using DevExpress.XtraReports.Web.ClientControls;
using Microsoft.AspNetCore.Mvc;

namespace MeldaRo.WebApi.Controllers;

public class CustomQueryBuilderController : QueryBuilderController {
    public CustomQueryBuilderController(IQueryBuilderMvcControllerService controllerService)
        : base(controllerService) {
    }
}
