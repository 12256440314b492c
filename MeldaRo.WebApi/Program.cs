using DevExpress.AspNetCore.Reporting;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.ReportDesigner.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using MeldaRo.Entities;
using MeldaRo.Entities.Interface;
using MeldaRo.ReportEngine.Birt.Engine;
using MeldaRo.ReportEngine.Birt.Service;
using MeldaRo.ReportEngine.Birt.Utility;
using MeldaRo.ReportEngine.Extensions;
using MeldaRo.ReportEngine.Helpers;
using MeldaRo.TableauEngine;
using MeldaRo.TableauEngine.Interface;
using MeldaRo.WebApi;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.EntityFrameworkCore;
using TelreNix.DAC.Implement;
using TelreNix.DAC.Interface;
using ValnoVik.DAC.Context;
using ValnoVik.DAC.Implement;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// AddDbContext registers ReportDbContext as scoped, so every scoped class below gets the same
// context within one request. The "ReportDb" connection string must be present, and UseNpgsql
// means it is a PostgreSQL database.
services.AddDbContext<ReportDbContext>(options => options.UseNpgsql(builder.Configuration.GetConnectionString("ReportDb")));
// Binds the AppConfigConstants section so it can be injected as options. A missing section leaves
// every property at its default.
services.Configure<AppConfigConstants>(builder.Configuration.GetSection("AppConfigConstants"));

// Data access, engine and delivery classes are scoped: one request's job data is never shared.
services.AddScoped<TelreNix.DAC.Interface.IReportService, TelreNix.DAC.Implement.ReportService>();
services.AddScoped<IExportService, ExportService>();
services.AddScoped<IConnectedAppDAC, ConnectedAppDAC>();
services.AddScoped<IFolderDAC, FolderDAC>();
services.AddScoped<IMailTableDAC, MailTableDAC>();
services.AddScoped<IPATUserDAC, PATUserDAC>();
services.AddScoped<IReportGenerateHistoryDAC, ReportGenerateHistoryDAC>();
services.AddScoped<ITabConfigDAC, TabConfigDAC>();
services.AddScoped<IStorageConfigDAC, StorageConfigDAC>();
services.AddScoped<ISftpConfigDAC, SftpConfigDAC>();
services.AddScoped<IUserMappingDAC, UserMappingDAC>();
services.AddScoped<ICryptoOperations, CryptoOperations>();
services.AddScoped<ITableauFactoryService, TableauFactoryService>();
services.AddScoped<IStorageEnvironmentType, StorageEnvironmentType>();
services.AddScoped<IStorageService, StorageService>();
services.AddScoped<IReportEngineCore, ReportEngineCore>();
services.AddScoped<IRepositoryService, RepositoryService>();
// Two IReportService interfaces are in scope through the using directives, so both this
// registration and the earlier one use full names.
services.AddScoped<MeldaRo.ReportEngine.Birt.Service.IReportService, MeldaRo.ReportEngine.Birt.Service.ReportService>();
// This logger is a singleton and outlives every request, so it must not take any of the scoped
// services above in its constructor.
services.AddSingleton<ICustomLogger, CustomLogger>();
services.AddScoped<ISessionManager, SessionManager>();

services.AddDevExpressControls();
services.AddScoped<ReportStorageWebExtension, CustomReportStorageWebExtension>();
services.AddScoped<ReportWizardCustomizationService, InstantReportWizardCustomizationService>();
services.AddScoped<WebDocumentViewerOperationLogger, MyOperationLogger>();

services.AddHttpContextAccessor();
// Session state needs an IDistributedCache. The in-memory cache keeps sessions in this process
// only, so they are lost on restart.
services.AddDistributedMemoryCache();
services.AddSession();
// The controllers check their own inputs: a non-nullable field is not implicitly required.
services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);

var app = builder.Build();

// A CustomExeption reaches the client as its status code and message; anything else as a 500.
app.UseExceptionHandler(errorApp => errorApp.Run(async context =>
{
    // Error is null when the feature is absent. The response is then a 500 with an empty body.
    var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
    context.Response.StatusCode = error is CustomExeption custom ? custom.StatusCode : StatusCodes.Status500InternalServerError;
    await context.Response.WriteAsync(error is CustomExeption known ? known.Message : error?.Message ?? "");
}));
// Session middleware must run before the endpoints that read HttpContext.Session.
app.UseSession();
app.MapDefaultControllerRoute();

app.Run();
