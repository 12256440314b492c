/*
 * Runs the data-access ReportService directly against the shared test database. Each test adds its
 * own rows through Db, opens a ReportDbContext and checks both what the service returns and what
 * lands in the tables. Fresh GUIDs in names and content URLs keep the tests independent of rows
 * left by earlier runs.
 */
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Implement;
using Xunit;

namespace MeldaRo.Tests;

public class DacTests
{
    /// <summary>
    /// Builds an unsaved report with every required column set, and the GUID keeps each name
    /// unique. contentUrl and tabConfigId are the values the save uses for the site row and the
    /// template's tab config.
    /// </summary>
    static ReportModel NewReport(string contentUrl, long tabConfigId) => new()
    {
        name = "r-" + Guid.NewGuid(), layout = [1, 2], display_name = "R", workbook_id = "wb", site_id = "site-luid",
        content_url = contentUrl, tab_config_id = tabConfigId, created_by = "alice", modified_by = "alice",
        created_at = DateTime.Now, modified_at = DateTime.Now, cultures = "[]",
    };

    [Fact]
    public void SaveReport_WritesSiteTemplateReportAndMapping_AndReusesTheSite()
    {
        long tab = Db.TabConfig("s").id;
        string site = "site-" + Guid.NewGuid();
        var first = NewReport(site, tab);
        var second = NewReport(site, tab);
        using var db = Db.Context();
        var service = new ReportService(db);
        // Both reports share one content URL. The assertions below expect a single site row for
        // them and two site-template mappings to it.
        service.SaveReport(first);
        service.SaveReport(second);

        // The lookup uses the upper-cased name, so the test expects lookup by name to ignore case.
        var stored = service.GetReportItemByName(first.name.ToUpper());
        // SaveReport writes template_id back onto the model passed in, which is why the in-memory
        // first can be compared with the stored row.
        Assert.Equal(first.template_id, stored.template_id);
        Assert.True(Guid.TryParse(stored.id, out _));
        Assert.Equal(tab, service.GetTabConfigIdByTemplateId(stored.template_id).tab_config_id);
        var sites = db.Sites.Where(x => x.content_url == site).ToList();
        Assert.Single(sites);
        Assert.Equal(2, db.SiteTemplateMapping.Count(x => x.site_id == sites[0].id));
    }

    [Fact]
    public void UpdateReport_ReplacesLayoutAndDelete_SoftDeletesOnce()
    {
        var report = NewReport("c-" + Guid.NewGuid(), Db.TabConfig("s").id);
        using (var db = Db.Context()) new ReportService(db).SaveReport(report);
        using (var db = Db.Context())
        {
            var service = new ReportService(db);
            string id = service.GetReportItemByName(report.name).id;
            service.UpdateReport(new DxReports { id = id, layout = [9], modified_by = "bob", modified_at = DateTime.Now });
            Assert.Equal([9], service.GetReportItem(id).layout);

            service.DeleteReport(id);
            // After a delete, GetReportItem gives null while the row is still there with deleted
            // set. Reads leave out deleted rows rather than removing them.
            Assert.Null(service.GetReportItem(id));
            Assert.True(db.Reports.Single(x => x.id == id).deleted);
            // A second delete of the same id counts as not found and throws 400 instead of passing
            // silently.
            var ex = Assert.Throws<CustomExeption>(() => service.DeleteReport(id));
            Assert.Equal((400, "Report not found"), (ex.StatusCode, ((Exception)ex).Message));
        }
    }

    [Fact]
    public void GetJobData_FlattensAnActiveJob_AndGivesNullForAnInactiveOne()
    {
        // The image argument fills image_data, which GetJobData copies into IMAGEURL. For the
        // plain config, with an empty image, the key is left out entirely.
        var withImages = Db.Config(image: "Sales/sheets/Map");
        var plain = Db.Config();
        var active = Db.Add(new Job { config_id = withImages.config_id, status = 1, report_engine_name = "e" });
        var activePlain = Db.Add(new Job { config_id = plain.config_id, status = 1, report_engine_name = "e" });
        var inactive = Db.Add(new Job { config_id = plain.config_id, status = 0, report_engine_name = "e" });
        using var db = Db.Context();
        var service = new ReportService(db);

        var data = service.GetJobData(active.job_id.ToString());
        Assert.Equal(withImages.config_id.ToString(), data[ReportConstants.CONFIGID]);
        // SERVER comes from the tableau_config row that Db.Config links each config to.
        Assert.Equal("http://127.0.0.1:1", data[ReportConstants.SERVER]);
        Assert.Equal("Sales/sheets/Map", data[ReportConstants.IMAGEURL]);
        Assert.Equal("0", data[ReportConstants.FOLDERID]);
        Assert.False(service.GetJobData(activePlain.job_id.ToString()).ContainsKey(ReportConstants.IMAGEURL));
        // An inactive job, with status 0, gives null rather than an empty dictionary.
        Assert.Null(service.GetJobData(inactive.job_id.ToString()));
    }

    [Fact]
    public void UpdateConfigStatusAndRuns_ChangeTheConfigRow()
    {
        var config = Db.Config();
        using (var db = Db.Context())
        {
            // next_time is set first so that the check below can see UpdateJobRuns clear it to
            // null.
            db.Configure.Single(x => x.config_id == config.config_id).next_time = DateTime.Now;
            db.SaveChanges();
            var service = new ReportService(db);
            Assert.Equal(1, service.UpdateConfigStatus(config.config_id, 4));
            Assert.Equal(1, service.UpdateJobRuns(config.config_id));
            // Both updates return the affected row count, 1 for an existing config, but an id with
            // no row gives -1 rather than 0.
            Assert.Equal(-1, service.UpdateJobRuns(-5));
        }
        using (var db = Db.Context())
        {
            var row = db.Configure.Single(x => x.config_id == config.config_id);
            // This reads through a new context, so the values come from the database and not from
            // the tracked entity. runs is 1 after the single UpdateJobRuns call.
            Assert.Equal((4, 1L, (DateTime?)null), (row.status, row.runs, row.next_time));
        }
    }
}
