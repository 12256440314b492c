using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MeldaRo.Tests;

/// <summary>
/// Each job of the service through HTTP against the program, with the database and the Tableau and
/// delivery stand-ins.
/// </summary>
public class WebApiTests
{
    static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

    static async Task<JToken> Json(HttpResponseMessage response)
    {
        string body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {body}");
        return JToken.Parse(body);
    }

    static string Text(byte[] bytes) => Encoding.Latin1.GetString(bytes);

    [Fact]
    public async Task Export_ReturnsTheReportInEachFormat()
    {
        var report = App.SaveReport();
        string token = App.Token();
        using var client = App.Client();
        foreach (string format in new[] { "pdf", "xls", "xlsx", "csv", "docx", "ppt" })
        {
            var body = await Json(await client.PostAsync("/Export", Form(("reportId", report.id), ("access", token), ("format", format), ("culture", "de-DE"))));
            Assert.Equal(report.name + "." + format, (string?)body["name"]);
            byte[] content = Convert.FromBase64String((string)body["content"]!);
            if (format is "pdf" or "csv")
            {
                Assert.Contains("Umsatz nach Region", Text(content));
                Assert.Contains("Central", Text(content));
            }
            else
            {
                using var package = new ZipArchive(new MemoryStream(content));
                string part = format switch { "docx" => "word/document.xml", "ppt" => "ppt/slides/slide1.xml", _ => "xl/worksheets/sheet2.xml" };
                Assert.NotNull(package.GetEntry(part));
            }
        }
        var missing = await client.PostAsync("/Export", Form(("access", token), ("format", "pdf")));
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
    }

    static ReportRequest Download(string reportName, string format) => new()
    {
        ReportName = reportName, BaseUrl = Db.TableauServer, ApiVersion = "3.4", SiteName = "", UserName = "alice", ClientOffset = "0",
        FilterData = "[]", FilterString = "", ParameterData = "[]", Sheets = "Superstore/sheets/Overview", OutputFormat = format,
        SelectedColumns = "", TimeStamp = "", ContentUrl = "", WorkbookUrl = ["Superstore"], TabConfigId = Db.TableauStub.id.ToString(),
        DataSourceSheet = "", DataSourceDashboard = "", DateFormat = "", access = App.Token(), culture = "",
        MultiReport = false, IsPaginatedReport = false, TransposeData = false, GenerateTxtEnabled = false,
    };

    [Fact]
    public async Task Download_ReturnsTheFile_OrAZipWithAFilePerFilterValue()
    {
        var report = App.SaveReport();
        using var client = App.Client();

        var single = await Json(await client.PostAsJsonAsync("/Export/Download", Download(report.name, "pdf")));
        Assert.Equal(report.name + ".pdf", (string?)single["name"]);
        Assert.Contains("Sales by region", Text(Convert.FromBase64String((string)single["content"]!)));

        var request = Download(report.name, "csv");
        request.MultiReport = true;
        request.MultiReportData = new MultiReport { Filters = new FiltersDto { List = [new FilterList { Name = "Region", Value = "West,East" }] } };
        var multi = await Json(await client.PostAsJsonAsync("/Export/Download", request));
        Assert.Equal(report.name + ".zip", (string?)multi["name"]);
        using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)multi["content"]!)));
        Assert.Equal([report.name + "_East.csv", report.name + "_West.csv"], zip.Entries.Select(e => e.Name).Order());
        string east = new StreamReader(zip.GetEntry(report.name + "_East.csv")!.Open()).ReadToEnd();
        Assert.Contains("East,700", east);
        Assert.DoesNotContain("West", east);
    }

    [Fact]
    public async Task Delete_SoftDeletes_AndNeedsAnId()
    {
        var report = App.SaveReport();
        using var client = App.Client();
        var delete = new HttpRequestMessage(HttpMethod.Delete, "/Report/Delete") { Content = Form(("reportId", report.id)) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(delete)).StatusCode);
        using (var db = Db.Context())
        {
            Assert.True(db.Reports.Single(x => x.id == report.id).deleted);
        }
        var empty = new HttpRequestMessage(HttpMethod.Delete, "/Report/Delete") { Content = Form(("reportId", "")) };
        var response = await client.SendAsync(empty);
        Assert.Equal((HttpStatusCode.BadRequest, "Report Id is missing"), (response.StatusCode, await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task HomePage_Renders()
    {
        using var client = App.Client();
        string page = await client.GetStringAsync("/");
        Assert.Contains("/DXXRD/GetDesignerModel", page);
    }

    /// <summary>
    /// An active DAILY job over the stored sample report for alice: pdf into her folder, mailed and
    /// uploaded to one SFTP target; change lets a test alter the config before it is saved.
    /// </summary>
    static (Job Job, Configure Config, Folder Folder, SftpConfig Sftp) ScheduledJob(Action<Configure>? change = null)
    {
        var report = App.SaveReport();
        var folder = Db.Add(new Folder("alice", "Daily", 1, "alice/daily-" + Guid.NewGuid().ToString("N"), DateTime.Now.AddDays(-1), DateTime.Now.AddDays(-1)));
        var mail = Db.Add(new MailTable { create_user = "alice", to_address = "team@example.com", subject = "Daily" });
        var sftp = Db.Add(new SftpConfig { folder = "/upload" });
        var config = new Configure
        {
            as_user = "alice", report_name = report.name, export_type = "1", view_content_url = "Superstore/sheets/Overview",
            image_data = "Superstore/sheets/Map", data_source_workbook = "Superstore", selected_columns = "", site_name = "",
            available_parameter_data = "", dynamic_csv_delimiter = ",", date_format = "", client_offset = "0", filter_data = "[]",
            parameter_data = "[]", frequency = "DAILY", schedule_data = "{\"weekDays\":false,\"interval\":1}",
            start_time = DateTime.Today, end_time = DateTime.Today.AddYears(1), tab_config_id = Db.TableauStub.id,
            folder_id = folder.Id, mail_id = mail.mail_id, is_export = 1, sftp_enabled = true, sftp_ids = sftp.id.ToString(),
            is_separate_mail = true,
        };
        change?.Invoke(config);
        Db.Add(config);
        var job = Db.Add(new Job { config_id = config.config_id, status = 1, report_engine_name = "birt" });
        return (job, config, folder, sftp);
    }

    static async Task StartEngine(Job job)
    {
        using var client = App.Client();
        var response = await client.GetAsync($"/Export/start-engine/{job.job_id}?triggerType=Run-Now");
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task StartEngine_RunsAScheduledJobAndDeliversIt()
    {
        var (job, config, folder, sftp) = ScheduledJob();
        await StartEngine(job);

        using var db = Db.Context();
        var generated = db.GeneratedReport.Single(x => x.config_id == config.config_id);
        string file = Path.Combine(App.OutputRoot, folder.FolderPath, config.report_name + ".pdf");
        Assert.Equal((config.report_name + ".pdf", folder.FolderPath + "/"), (generated.gen_report_name, generated.report_path));
        Assert.Contains("Central", Text(File.ReadAllBytes(file)));
        Assert.True(db.Folder.Single(x => x.Id == folder.Id).UpdatedDate > folder.UpdatedDate);
        Assert.True(File.Exists(Path.Combine(App.Outbox, "mail", generated.gen_report_id + ".json")));
        Assert.True(File.Exists(Path.Combine(App.Outbox, "sftp", sftp.id.ToString(), config.report_name + ".pdf")));
        var history = db.ReportGenerateHistory.Single(x => x.configId == config.config_id);
        Assert.Equal((true, true, "Run-Now", DateTime.Today.AddDays(1)), (history.creationStatus, history.deliveryStatus, history.triggerType, history.nextScheduleRun));
        var saved = db.Configure.Single(x => x.config_id == config.config_id);
        Assert.Equal((0, 1L), (saved.status, saved.runs));
    }

    [Fact]
    public async Task StartEngine_RunsABurstJobOncePerUser()
    {
        var (job, config, _, _) = ScheduledJob(c => c.sftp_enabled = false);
        // alice is in both groups; carol has no e-mail address and is left out.
        Db.Add(new report_burst_configure_table { config_id = config.config_id, users = "[\"Sales\",\"West\"]", user_type = 2 });
        await StartEngine(job);

        using var db = Db.Context();
        Assert.Equal(2, db.GeneratedReport.Count(x => x.config_id == config.config_id));
        Assert.Equal(2, db.ReportGenerateHistory.Count(x => x.configId == config.config_id));
        Assert.Equal(1L, db.Configure.Single(x => x.config_id == config.config_id).runs);
    }

    [Fact]
    public async Task StartEngine_ZipsAnEncryptedJobWithThePasswordTheJarDecrypts()
    {
        var (job, config, folder, _) = ScheduledJob(c =>
        {
            c.sftp_enabled = false;
            c.encryption_enabled = true;
            c.encryption_password = Convert.ToBase64String(Encoding.UTF8.GetBytes("s3cret"));
        });
        await StartEngine(job);

        using var db = Db.Context();
        string name = db.GeneratedReport.Single(x => x.config_id == config.config_id).gen_report_name!;
        Assert.EndsWith(".zip", name);
        using var zip = Ionic.Zip.ZipFile.Read(Path.Combine(App.OutputRoot, folder.FolderPath, name));
        Assert.Throws<Ionic.Zip.BadPasswordException>(() => zip[config.report_name + ".pdf"].Extract(Stream.Null));
        var pdf = new MemoryStream();
        zip[config.report_name + ".pdf"].ExtractWithPassword(pdf, "s3cret");
        Assert.Contains("Central", Text(pdf.ToArray()));
    }
}
