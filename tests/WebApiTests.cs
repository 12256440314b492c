/*
 * Drives the service end to end over HTTP through App.Client(), with reports stored through
 * App.SaveReport and rows added through Db, then checks both the replies and what the service left
 * in the database, the output folders and the outbox. Small helpers build form bodies, parse JSON
 * replies, and round-trip report layouts through XML so designer replies can be inspected as
 * XtraReport objects. The scheduled-engine tests share ScheduledJob, which adds a report, folder,
 * mail row, SFTP row, config and job in that order because each later row holds ids of earlier
 * ones. StartEngine then triggers one run of that job by its id.
 */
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
    /// <summary>
    /// Keeps the pairs in the given order as separate fields, so a repeated key would be sent twice
    /// rather than merged.
    /// </summary>
    static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

    /// <summary>
    /// Reads the body before asserting so that a failing status reports both the numeric code and
    /// the server's text, e.g. "400: reportId is missing". It then parses any JSON token, so
    /// callers can index objects and iterate arrays alike.
    /// </summary>
    static async Task<JToken> Json(HttpResponseMessage response)
    {
        string body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {body}");
        return JToken.Parse(body);
    }

    /// <summary>
    /// Latin1 maps every byte to exactly one character, so binary output such as pdf decodes
    /// without error and the ASCII text inside it can be searched with Contains.
    /// </summary>
    static string Text(byte[] bytes) => Encoding.Latin1.GetString(bytes);

    [Fact]
    public async Task Export_ReturnsTheReportInEachFormat()
    {
        // Stores the sample layout; rendered under de-DE its title comes out in German, and its
        // data includes a Central row.
        var report = App.SaveReport();
        string token = App.Token();
        using var client = App.Client();
        // Each format is a separate request with the same token; ppt is checked as a zip package
        // with a slides part, not as a legacy binary.
        foreach (string format in new[] { "pdf", "xls", "xlsx", "csv", "docx", "ppt" })
        {
            // The reply is JSON carrying the file name, built as the report name plus the
            // requested format as extension, and the file itself as base64.
            var body = await Json(await client.PostAsync("/Export", Form(("reportId", report.id), ("access", token), ("format", format), ("culture", "de-DE"))));
            Assert.Equal(report.name + "." + format, (string?)body["name"]);
            byte[] content = Convert.FromBase64String((string)body["content"]!);
            // Only pdf and csv keep searchable text; the other formats are checked by structure
            // alone.
            if (format is "pdf" or "csv")
            {
                Assert.Contains("Umsatz nach Region", Text(content));
                Assert.Contains("Central", Text(content));
            }
            else if (format == "xls")
            {
                // Legacy xls is checked only by its first four bytes against a fixed signature.
                Assert.Equal([0xD0, 0xCF, 0x11, 0xE0], content[..4]);
            }
            else
            {
                // docx, ppt and xlsx are zip packages, so one known part path per format must
                // exist; xlsx takes the default branch.
                using var package = new ZipArchive(new MemoryStream(content));
                string part = format switch { "docx" => "word/document.xml", "ppt" => "ppt/slides/slide1.xml", _ => "xl/worksheets/sheet1.xml" };
                Assert.NotNull(package.GetEntry(part));
            }
        }
        // Without reportId the endpoint answers 400 with a plain-text body, not JSON, so the raw
        // reply is read instead of going through Json.
        var missing = await client.PostAsync("/Export", Form(("access", token), ("format", "pdf")));
        Assert.Equal((HttpStatusCode.BadRequest, "reportId is missing"), (missing.StatusCode, await missing.Content.ReadAsStringAsync()));
    }

    /// <summary>
    /// Fills every field with neutral values: filters and parameters as empty JSON arrays "[]",
    /// offset "0", one workbook with the Overview sheet, and the multi-report, paginated, transpose
    /// and txt switches off. Tests then change only the fields under test. A fresh token is taken
    /// on each call.
    /// </summary>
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
        // Adds a detail report band over the ParameterDataSet member of the layout's own data
        // source, so each request parameter renders as a name and value row in the output.
        var layout = App.SampleLayout();
        var parameterRow = new DetailBand();
        parameterRow.Controls.Add(App.Bound("parameterName", "[parameterString]"));
        parameterRow.Controls.Add(App.Bound("parameterValue", "[parameterValue]"));
        var parameters = new DetailReportBand { DataMember = "ParameterDataSet", DataSource = layout.DataSource };
        parameters.Controls.Add(parameterRow);
        layout.Bands.Add(parameters);
        var report = App.SaveReport(layout);
        using var client = App.Client();

        var singleRequest = Download(report.name, "pdf");
        // ParameterData is a JSON array of Name/Value objects; this one parameter must appear in
        // the pdf as "Year  2026".
        singleRequest.ParameterData = "[{\"Name\":\"Year\",\"Value\":\"2026\"}]";
        var single = await Json(await client.PostAsJsonAsync("/Export/Download", singleRequest));
        Assert.Equal(report.name + ".pdf", (string?)single["name"]);
        string singleText = Text(Convert.FromBase64String((string)single["content"]!));
        Assert.Contains("Sales by region", singleText);
        Assert.Contains("Year  2026", singleText);

        var paginatedRequest = Download(report.name, "pdf");
        paginatedRequest.IsPaginatedReport = true;
        // A paginated request splits a filter's comma list into one page per value, here West then
        // East, in the order given.
        paginatedRequest.PaginatedReportData = new PaginatedReport { Filters = new FiltersDto { List = [new FilterList { Name = "Region", Value = "West,East" }] } };
        var paginated = await Json(await client.PostAsJsonAsync("/Export/Download", paginatedRequest));
        Assert.Equal(report.name + ".pdf", (string?)paginated["name"]);
        // Splits on the text-object start "BT /F1" and drops the preamble before the first match;
        // the test expects one such chunk per page and checks that no page mixes the two regions.
        string[] pages = Text(Convert.FromBase64String((string)paginated["content"]!)).Split("BT /F1")[1..];
        Assert.Equal(2, pages.Length);
        Assert.True(pages[0].Contains("West") && !pages[0].Contains("East"), pages[0]);
        Assert.True(pages[1].Contains("East") && !pages[1].Contains("West"), pages[1]);

        var request = Download(report.name, "csv");
        request.MultiReport = true;
        // A multi-report request with the same comma list yields a zip instead of one file,
        // holding one file per value named report_Value.csv.
        request.MultiReportData = new MultiReport { Filters = new FiltersDto { List = [new FilterList { Name = "Region", Value = "West,East" }] } };
        var multi = await Json(await client.PostAsJsonAsync("/Export/Download", request));
        Assert.Equal(report.name + ".zip", (string?)multi["name"]);
        using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)multi["content"]!)));
        // Entry names are sorted before comparing, so the order inside the zip is not part of the
        // check.
        Assert.Equal([report.name + "_East.csv", report.name + "_West.csv"], zip.Entries.Select(e => e.Name).Order());
        string east = new StreamReader(zip.GetEntry(report.name + "_East.csv")!.Open()).ReadToEnd();
        // Each file is filtered to its own value: the East file has East rows only, and the West
        // file holds the West row with its decimal amount.
        Assert.Contains("East,700", east);
        Assert.DoesNotContain("West", east);
        Assert.Contains("West,1200.5", new StreamReader(zip.GetEntry(report.name + "_West.csv")!.Open()).ReadToEnd());

        // A failure before any file is named reaches the client as itself.
        request.FilterData = "not json";
        // FilterData that is not JSON fails to parse; the reply is 500 with the parser's message
        // as body, not a zip.
        var failed = await client.PostAsJsonAsync("/Export/Download", request);
        Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
        Assert.StartsWith("Unexpected character", await failed.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Delete_SoftDeletes_AndNeedsAnId()
    {
        var report = App.SaveReport();
        using var client = App.Client();
        // DELETE is sent with a form body carrying reportId.
        var delete = new HttpRequestMessage(HttpMethod.Delete, "/Report/Delete") { Content = Form(("reportId", report.id)) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(delete)).StatusCode);
        // A fresh context reads the row after the request: the row still exists with deleted set
        // to true rather than being removed.
        using (var db = Db.Context())
        {
            Assert.True(db.Reports.Single(x => x.id == report.id).deleted);
        }
        // An empty id is rejected with 400 and a plain-text message.
        var empty = new HttpRequestMessage(HttpMethod.Delete, "/Report/Delete") { Content = Form(("reportId", "")) };
        var response = await client.SendAsync(empty);
        Assert.Equal((HttpStatusCode.BadRequest, "Report Id is missing"), (response.StatusCode, await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task HomePage_Renders()
    {
        using var client = App.Client();
        string page = await client.GetStringAsync("/");
        // The home page must link to the designer model endpoint that
        // DesignerModel_BuildsNewAndStoredReports_ForATokenHolder exercises.
        Assert.Contains("/DXXRD/GetDesignerModel", page);
    }

    /// <summary>
    /// An active DAILY job over the stored sample report for alice: pdf into her folder, mailed and
    /// uploaded to one SFTP target; change lets a test alter the config before it is saved.
    /// </summary>
    static (Job Job, Configure Config, Folder Folder, SftpConfig Sftp) ScheduledJob(Action<Configure>? change = null)
    {
        var report = App.SaveReport();
        // The GUID in the path gives each call its own output directory; the dates are set a day
        // back so a run can be seen to advance UpdatedDate.
        var folder = Db.Add(new Folder("alice", "Daily", 1, "alice/daily-" + Guid.NewGuid().ToString("N"), DateTime.Now.AddDays(-1), DateTime.Now.AddDays(-1)));
        var mail = Db.Add(new MailTable { create_user = "alice", to_address = "team@example.com", subject = "Daily" });
        var sftp = Db.Add(new SftpConfig { folder = "/upload" });
        // schedule_data asks for a daily interval of 1 with weekDays off; sftp_ids is a comma list
        // of ids as text. change runs last, so it can override any of these values.
        var config = Db.Config("Superstore/sheets/Map", Db.TableauStub.id, c =>
        {
            c.as_user = "alice";
            c.report_name = report.name;
            c.view_content_url = "Superstore/sheets/Overview";
            c.client_offset = "0";
            c.filter_data = "[]";
            c.parameter_data = "[]";
            c.schedule_data = "{\"weekDays\":false,\"interval\":1}";
            c.folder_id = folder.Id;
            c.mail_id = mail.mail_id;
            c.is_export = 1;
            c.sftp_enabled = true;
            c.sftp_ids = sftp.id.ToString();
            c.is_separate_mail = true;
            change?.Invoke(c);
        });
        // The job only points at the config; StartEngine triggers the run by job id.
        var job = Db.Add(new Job { config_id = config.config_id, status = 1, report_engine_name = "birt" });
        return (job, config, folder, sftp);
    }

    static async Task StartEngine(Job job)
    {
        using var client = App.Client();
        // The test reads results straight after this call, so it relies on the request returning
        // only once the run has finished.
        var response = await client.GetAsync($"/Export/start-engine/{job.job_id}?triggerType=Run-Now");
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task StartEngine_RunsAScheduledJobAndDeliversIt()
    {
        // Appends id 0, which has no SFTP row; the run still succeeds and the history's sentTo
        // records "Deleted SFTP Configuration!" for it.
        var (job, config, folder, sftp) = ScheduledJob(c => c.sftp_ids += ",0");
        await StartEngine(job);

        using var db = Db.Context();
        var generated = db.GeneratedReport.Single(x => x.config_id == config.config_id);
        // The file lands under App.OutputRoot, then the folder path, then the report name with
        // ".pdf"; report_path is stored with a trailing slash.
        string file = Path.Combine(App.OutputRoot, folder.FolderPath, config.report_name + ".pdf");
        Assert.Equal((config.report_name + ".pdf", folder.FolderPath + "/"), (generated.gen_report_name, generated.report_path));
        Assert.Contains("Central", Text(File.ReadAllBytes(file)));
        // The folder's UpdatedDate must move past the day-old value set in ScheduledJob.
        Assert.True(db.Folder.Single(x => x.Id == folder.Id).UpdatedDate > folder.UpdatedDate);
        // Mail delivery leaves a JSON file named by the generated report id; the SFTP copy lands
        // under sftp/<id>/ with the same file name.
        Assert.True(File.Exists(Path.Combine(App.Outbox, "mail", generated.gen_report_id + ".json")));
        Assert.True(File.Exists(Path.Combine(App.Outbox, "sftp", sftp.id.ToString(), config.report_name + ".pdf")));
        var history = db.ReportGenerateHistory.Single(x => x.configId == config.config_id);
        // With a daily interval of 1, the next run is recorded as midnight tomorrow, and both
        // creation and delivery are flagged as successful.
        Assert.Equal((true, true, "Run-Now", DateTime.Today.AddDays(1)), (history.creationStatus, history.deliveryStatus, history.triggerType, history.nextScheduleRun));
        Assert.Contains("Deleted SFTP Configuration!", history.sentTo);
        var saved = db.Configure.Single(x => x.config_id == config.config_id);
        // After the run the config's status is 0 and runs is 1.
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
        // One generated report and one history row per recipient, yet runs counts the job once.
        Assert.Equal(2, db.GeneratedReport.Count(x => x.config_id == config.config_id));
        Assert.Equal(2, db.ReportGenerateHistory.Count(x => x.configId == config.config_id));
        Assert.Equal(1L, db.Configure.Single(x => x.config_id == config.config_id).runs);
    }

    [Fact]
    public async Task StartEngine_ZipsAnEncryptedJobWithThePasswordTheJarDecrypts()
    {
        Action<Configure> encrypted = c =>
        {
            c.sftp_enabled = false;
            c.encryption_enabled = true;
            // The password is stored as base64 of its UTF-8 bytes; the plain "s3cret" must open
            // the zip.
            c.encryption_password = Convert.ToBase64String(Encoding.UTF8.GetBytes("s3cret"));
        };
        var (job, config, folder, _) = ScheduledJob(encrypted);
        await StartEngine(job);

        using var db = Db.Context();
        string name = db.GeneratedReport.Single(x => x.config_id == config.config_id).gen_report_name!;
        Assert.EndsWith(".zip", name);
        string dir = Path.Combine(App.OutputRoot, folder.FolderPath);
        // Only the zip remains in the folder; no unencrypted pdf is left beside it.
        Assert.Equal([name], Directory.GetFiles(dir).Select(Path.GetFileName));
        using var zip = Ionic.Zip.ZipFile.Read(Path.Combine(dir, name));
        // Reading the entry without a password must throw, so the entry itself is encrypted, not
        // only the outer file.
        Assert.Throws<Ionic.Zip.BadPasswordException>(() => zip[config.report_name + ".pdf"].Extract(Stream.Null));
        var pdf = new MemoryStream();
        zip[config.report_name + ".pdf"].ExtractWithPassword(pdf, "s3cret");
        Assert.Contains("Central", Text(pdf.ToArray()));

        // Mailed together, the pdf and the csv are zipped once more after the last export.
        var (combined, _, combinedFolder, _) = ScheduledJob(c => { encrypted(c); c.is_separate_mail = false; c.export_type = "1,6"; });
        // With separate mail off and two export types, every file left in the folder must be a
        // zip.
        await StartEngine(combined);
        Assert.All(Directory.GetFiles(Path.Combine(App.OutputRoot, combinedFolder.FolderPath)), file => Assert.EndsWith(".zip", file));
    }

    /// <summary>
    /// Serializes to the XML layout format as a UTF-8 string; Load does the reverse, so test
    /// layouts can be posted and replies inspected.
    /// </summary>
    static string Layout(XtraReport report)
    {
        var stream = new MemoryStream();
        report.SaveLayoutToXml(stream);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    static XtraReport Load(string layout)
    {
        var report = new XtraReport();
        report.LoadLayout(new MemoryStream(Encoding.UTF8.GetBytes(layout)));
        return report;
    }

    [Fact]
    public async Task DesignerModel_BuildsNewAndStoredReports_ForATokenHolder()
    {
        var stored = App.SaveReport();
        using var client = App.Client();
        string newReport = $"https://localhost/?workbookId=wb-superstore&siteId={App.SiteId}&tabConfigId={Db.TableauStub.id}&username=alice&contentUrl=https%3A%2F%2Fsite";
        var request = new HttpRequestMessage(HttpMethod.Post, "/DXXRD/GetDesignerModel") { Content = Form(("reportUrl", newReport)) };
        // The endpoint needs a bearer token; the same request without one gets 401 below.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.Token());

        var model = await Json(await client.SendAsync(request));
        // The designer model disables adding data sources.
        Assert.False((bool)model["dataSourceSettings"]!["allowAddDataSource"]!);
        var report = Load((string)model["reportLayout"]!);
        Assert.Equal("wb-superstore", report.Parameters.Single(p => p.Name == "workbookId").Value);
        Assert.Equal("https://site", report.Parameters.Single(p => p.Name == "contentUrl").Value);
        // The new layout must refer to the data member built from the workbook's Overview sheet.
        Assert.Contains("Superstore_Overview", Layout(report));

        string token = App.Token();
        // A stored report is opened by reportId; the reply sets its reportId parameter and sets
        // access to the caller's token.
        request = new HttpRequestMessage(HttpMethod.Post, "/DXXRD/GetDesignerModel") { Content = Form(("reportUrl", "http://localhost/?reportId=" + stored.id)) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var storedReport = Load((string)(await Json(await client.SendAsync(request)))["reportLayout"]!);
        Assert.Equal(stored.id, storedReport.Parameters.Single(p => p.Name == "reportId").Value);
        Assert.Equal(token, storedReport.Parameters.Single(p => p.Name == "access").Value);
        Assert.Contains(storedReport.AllControls<XRLabel>(), l => l.Text == "Sales by region");

        var anonymous = await client.PostAsync("/DXXRD/GetDesignerModel", Form(("reportUrl", newReport)));
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }

    [Fact]
    public async Task Designer_SavesSavesAsNewAndListsReports()
    {
        using var client = App.Client();
        // The GUID keeps the name unique, so only the second save below trips the duplicate-name
        // check.
        string name = "designed-" + Guid.NewGuid().ToString("N");
        var layout = App.SampleLayout();
        layout.Parameters.Add(new Parameter { Name = "tabConfigId", Value = Db.TableauStub.id.ToString() });
        layout.Parameters.Add(new Parameter { Name = "contentUrl", Value = "default" });
        layout.Parameters.Add(new Parameter { Name = "username", Value = "alice" });
        // The caller's access token travels inside the layout; the stored copy must not contain it
        // after saving.
        layout.Parameters.Add(new Parameter { Name = "access", Value = "callers-token" });

        // SaveNewReport returns the new report's id in the "reportUrl" field, which SaveReport
        // then takes as its reportUrl.
        string id = (string)(await Json(await client.PostAsync("/DXXRD/SaveNewReport", Form(("reportName", name), ("reportLayout", Layout(layout))))))["reportUrl"]!;
        var again = await client.PostAsync("/DXXRD/SaveNewReport", Form(("reportName", name), ("reportLayout", Layout(layout))));
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.Contains("Report Name already exists", await again.Content.ReadAsStringAsync());

        layout.Parameters.Add(new Parameter { Name = "reportId", Value = id });
        layout.AllControls<XRLabel>().First(l => l.Name == "title").Text = "Revised";
        await Json(await client.PostAsync("/DXXRD/SaveReport", Form(("reportUrl", id), ("reportLayout", Layout(layout)))));
        using (var db = Db.Context())
        {
            string stored = Encoding.UTF8.GetString(db.Reports.Single(x => x.id == id).layout);
            Assert.Contains("Revised", stored);
            Assert.DoesNotContain("callers-token", stored);
        }

        // GetUrls returns an object mapping each report id to its name.
        var urls = await Json(await client.GetAsync("/DXXRD/GetUrls"));
        Assert.Equal(name, (string?)urls[id]);
    }

    [Fact]
    public async Task Wizard_OffersThePprReport_AndCreatesEachCustomType()
    {
        var stored = App.SaveReport();
        using var client = App.Client();
        var types = await Json(await client.GetAsync("/DXXRD/GetReportTypes"));
        // The wizard's type list must include the PPR entry with that text and id.
        Assert.Contains(types, t => (string?)t["text"] == "PPR Report" && (string?)t["id"] == "PPRReport");

        string reportUrl = $"http://localhost/?reportId={stored.id}&access={App.Token()}";
        // Prepend puts each field before the list, so the body order is reportUrl,
        // reportTemplateId, dataMember, then any extra fields.
        async Task<(string Type, XtraReport Report)> Create(string template, params (string, string)[] fields)
        {
            var body = await Json(await client.PostAsync("/DXXRD/CreateWizardReport",
                Form(fields.Prepend(("dataMember", "Superstore_Overview")).Prepend(("reportTemplateId", template)).Prepend(("reportUrl", reportUrl)).ToArray())));
            return ((string)body["reportType"]!, Load((string)body["reportLayout"]!));
        }

        // Template ids map to report types: PPRTableReport gives TableReport, CustomLabelReport
        // gives XtraReport, and InstantReport keeps its own name.
        Assert.Equal("InstantReport", (await Create("InstantReport")).Type);
        var ppr = (await Create("PPRReport")).Report;
        Assert.NotNull(ppr.Bands[BandKind.TopMargin]);
        // The PPR template adds top and bottom margins, with a confidentiality label in the bottom
        // one.
        Assert.Contains(ppr.Bands[BandKind.BottomMargin]!.AllControls<XRLabel>(), l => l.Text.StartsWith("Highly Confidential"));
        var table = await Create("PPRTableReport");
        Assert.Equal("TableReport", table.Type);
        Assert.Contains(table.Report.Bands[BandKind.TopMargin]!.AllControls<XRLabel>(), l => l.Text == "REPORT TITLE");
        // One row, one column and one data field each; the cross tab binds to the given data
        // member.
        var crossTab = (await Create("CrossTab", ("rowFields", "Region"), ("columnFields", "Category"), ("dataFields", "Sales"))).Report;
        var grid = crossTab.AllControls<XRCrossTab>().Single();
        Assert.Equal(("Superstore_Overview", "Region", "Category", "Sales"),
            (grid.DataMember, grid.RowFields.Single().FieldName, grid.ColumnFields.Single().FieldName, grid.DataFields.Single().FieldName));
        Assert.Equal("XtraReport", (await Create("CustomLabelReport")).Type);
    }

    [Fact]
    public async Task Viewer_OpensAndExports_ButRefusesAMultiPageImage()
    {
        using var client = App.Client();
        // Saves the layout, opens it in the viewer and returns the reply with documentId and
        // pageCount.
        async Task<JToken> Open(XtraReport layout) => await Json(await client.PostAsync("/DXXRDV/OpenReport",
            Form(("reportUrl", $"http://localhost/?reportId={App.SaveReport(layout).id}&access={App.Token()}"))));

        var document = await Open(App.SampleLayout());
        // Export goes by documentId from the open reply; the pdf must carry the sample title.
        var pdf = await client.PostAsync("/DXXRDV/ExportTo", Form(("documentId", (string)document["documentId"]!), ("format", "pdf")));
        Assert.Contains("Sales by region", Text(await pdf.Content.ReadAsByteArrayAsync()));

        // Twenty-five detail report bands over the designer's two sample rows: fifty rows, two pages.
        var tall = App.SampleLayout();
        var band = tall.Bands.OfType<DetailReportBand>().Single();
        for (int i = 0; i < 24; i++)
        {
            // Each copy shares the original band's data member and data source, so each repeats
            // the sample rows.
            var copy = new DetailReportBand { DataMember = band.DataMember, DataSource = band.DataSource };
            copy.Controls.Add(band.Controls[0]);
            tall.Bands.Add(copy);
        }
        var pages = await Open(tall);
        Assert.Equal(2, (int)pages["pageCount"]!);
        var image = await client.PostAsync("/DXXRDV/ExportTo", Form(("documentId", (string)pages["documentId"]!), ("format", "image")));
        // Image export of a document with more than one page fails with 500 and a message, not an
        // image.
        Assert.Equal(HttpStatusCode.InternalServerError, image.StatusCode);
        Assert.Contains("Image cannot export more than one page report", await image.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task QueryBuilder_AnswersTheDataSourceFields()
    {
        using var client = App.Client();
        var fields = await Json(await client.PostAsync("/DXXQB/GetFields",
            Form(("reportUrl", $"http://localhost/?reportId={App.SaveReport().id}&access={App.Token()}"))));
        // GetFields returns an object keyed by data member with its field names in order, plus
        // "Images" listing the data members in order.
        Assert.Equal(["Region", "Category", "Sales", "Profit"], fields["Superstore_Overview"]!.Select(f => (string)f!));
        Assert.Equal(["Superstore_Overview", "Superstore_Map"], ((JArray)fields["Images"]!).Select(f => (string)f!));
    }
}
