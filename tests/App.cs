using DevExpress.DataAccess.Json;
using DevExpress.XtraReports.Localization;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using MeldaRo.TableauEngine.Interface;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaRo.Tests;

/// <summary>
/// The program as Program.cs joins it, with the database and the stand-ins test.sh starts; the
/// storage row that every run writes under; a stored sample report over the stand-in's Superstore
/// workbook.
/// </summary>
public static class App
{
    public const string SiteId = "a1b2c3d4-0000-4000-8000-000000000001";
    private static readonly Lazy<WebApplicationFactory<Program>> factory = new(() => new WebApplicationFactory<Program>()
        .WithWebHostBuilder(host => host.UseSetting("ConnectionStrings:ReportDb", Db.ConnectionString)));
    private static readonly Lazy<StorageConfig> storage = new(() => Db.Add(new StorageConfig
    {
        ReportsOutputPath = Path.Combine(Path.GetTempPath(), "meldaro-tests-" + Guid.NewGuid().ToString("N")) + "/",
        EnvironmentType = "local", status = true,
    }));

    public static string RepositoryRoot { get; } = FindRoot(AppContext.BaseDirectory);
    public static string Outbox => Path.Combine(RepositoryRoot, "outbox");

    public static HttpClient Client()
    {
        _ = storage.Value;
        return factory.Value.CreateClient();
    }

    /// <summary>
    /// A service resolved in a scope of its own, as a request would get it.
    /// </summary>
    public static T Get<T>() where T : notnull
    {
        _ = storage.Value;
        return factory.Value.Services.CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    public static string OutputRoot => storage.Value.ReportsOutputPath;

    /// <summary>
    /// A session token of the stand-in's admin user on its default site.
    /// </summary>
    public static string Token() => Get<ITableauFactoryService>().SetTableauAuth(new()
    {
        [ReportConstants.SERVER] = Db.TableauStub.server, [ReportConstants.APIVERSION] = "3.4", [ReportConstants.SITE_NAME] = "",
    })[ReportConstants.USERTOKEN];

    /// <summary>
    /// A title in the top margin (localized for de-DE) and, per row of Superstore_Overview, the
    /// region and sales; parameters workbookId and siteId as the designer stores them.
    /// </summary>
    public static XtraReport SampleLayout()
    {
        var report = new XtraReport { Name = "Superstore", DisplayName = "Superstore" };
        report.Parameters.Add(new Parameter { Name = "workbookId", Value = "wb-superstore", Visible = false });
        report.Parameters.Add(new Parameter { Name = "siteId", Value = SiteId, Visible = false });
        var source = new JsonDataSource { Name = "DataSource", JsonSource = new CustomJsonSource("{}") };
        source.Fill();
        report.DataSource = source;
        var margin = new TopMarginBand();
        margin.Controls.Add(new XRLabel { Name = "title", Text = "Sales by region" });
        report.Bands.Add(margin);
        var detail = new DetailBand();
        detail.Controls.Add(Bound("region", "[Region]"));
        detail.Controls.Add(Bound("sales", "[Sales]"));
        var detailReport = new DetailReportBand { DataMember = "Superstore_Overview", DataSource = source };
        detailReport.Controls.Add(detail);
        report.Bands.Add(detailReport);
        report.LocalizationItems.Add(new LocalizationItem("title", "de-DE", "Text", "Umsatz nach Region"));
        return report;
    }

    public static XRLabel Bound(string name, string expression)
    {
        var label = new XRLabel { Name = name };
        label.ExpressionBindings.Add(new ExpressionBinding("Text", expression));
        return label;
    }

    /// <summary>
    /// Stores a layout under a new name, as the designer's save does, and returns its row.
    /// </summary>
    public static DxReports SaveReport(XtraReport? layout = null)
    {
        var stream = new MemoryStream();
        (layout ?? SampleLayout()).SaveLayoutToXml(stream);
        string name = "report-" + Guid.NewGuid().ToString("N");
        var service = Get<TelreNix.DAC.Interface.IReportService>();
        service.SaveReport(new ReportModel
        {
            name = name, layout = stream.ToArray(), display_name = name, workbook_id = "wb-superstore", site_id = SiteId,
            content_url = "", tab_config_id = Db.TableauStub.id, created_by = "alice", modified_by = "alice",
            created_at = DateTime.Now, modified_at = DateTime.Now, cultures = "[]",
        });
        return service.GetReportItemByName(name);
    }

    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "MeldaRo.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);
}
