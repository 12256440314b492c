/*
 * Tests the report engine mostly through services resolved from the running program with App.Get,
 * plus a few export and helper classes built directly. The tests cover on-demand and paginated
 * generation, export code and extension mapping, file and folder naming, the generated-report
 * record, next-run dates for monthly, weekly and weekday schedules, zip compression, and the CSV,
 * pivot, Excel and PowerPoint helpers. Reports are first stored with App.SaveReport. On-demand
 * jobs come from OnDemandJob, which signs in for a fresh token on each call. Two private
 * scheduling methods are reached by reflection by name, so renaming them breaks these tests.
 */
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using DevExpress.DataAccess.Json;
using DevExpress.XtraReports.UI;
using Ionic.Zip;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using MeldaRo.ReportEngine.Birt.Engine;
using MeldaRo.ReportEngine.Birt.Service;
using MeldaRo.ReportEngine.Birt.Utility;
using MeldaRo.ReportEngine.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;
using BirtReportService = MeldaRo.ReportEngine.Birt.Service.IReportService;

namespace MeldaRo.Tests;

/// <summary>
/// The report engine (002) as the program joins it, with the database and the Tableau stand-in.
/// </summary>
public class ReportEngineTests
{
    /// <summary>
    /// The job data ExportController.Download hands the engine for an on-demand run.
    /// </summary>
    public static Dictionary<string, string> OnDemandJob(string reportName, string format) => new()
    {
        [ReportConstants.SERVER] = Db.TableauServer, [ReportConstants.APIVERSION] = "3.4", [ReportConstants.SITE_NAME] = "",
        [ReportConstants.ASUSER] = "alice", [ReportConstants.CLIENT_OFFSET] = "0", [ReportConstants.FILTERDATA] = "[]",
        [ReportConstants.PARAMETERDATA] = "[]", [ReportConstants.VIEWURL] = "Superstore/sheets/Overview",
        [ReportConstants.EXPORTTYPE] = format, [ReportConstants.SAVEDREPORTNAME] = reportName, [ReportConstants.REPORTNAME] = reportName,
        [ReportConstants.CONFIGID] = "-1", [ReportConstants.ROWCOUNT] = "0", [ReportConstants.PAGECOUNT] = "0",
        [ReportConstants.FILTERBYSTATUS] = "false", [ReportConstants.CREATIONSTATUS] = "true", ["customReportName"] = "",
        ["customTimestampEnabled"] = "", [ReportConstants.USERTOKEN] = App.Token(), [ReportConstants.SITEID] = App.SiteId,
        [ReportConstants.IS_MULTI_REPORT] = "False", [ReportConstants.IS_PAGINATED_REPORT] = "False",
    };

    [Fact]
    public void OnDemand_UnknownReportFailsWith400()
    {
        // No stored report has this name, so generation stops with a CustomExeption carrying 400.
        var ex = Assert.Throws<CustomExeption>(() => App.Get<BirtReportService>().generateOnDemandReport(OnDemandJob("no-such-report", "pdf")));
        Assert.Equal(400, ex.StatusCode);
    }

    [Fact]
    public void Paginated_ExportsEachRunsPagesOnce()
    {
        var report = App.SaveReport();
        var service = App.Get<BirtReportService>();
        for (int run = 0; run < 2; run++)
        {
            var job = OnDemandJob(report.name, "pdf");
            job[ReportConstants.IS_PAGINATED_REPORT] = "True";
            // The paginated data splits Region into the comma-separated values West and East, one
            // page per value. The expected result is a single file, whose path goes into filePath
            // and is listed alone in FILE_LIST with a trailing comma.
            job[ReportConstants.PAGINATED_REPORT_DATA] = "[{\"Name\":\"Region\",\"Value\":\"West,East\"}]";
            service.generateOnDemandReport(job);
            Assert.Equal(job["filePath"] + ",", job[ReportConstants.FILE_LIST]);
            // This counts the PDF begin-text operators that use font F1, with the bytes read as
            // Latin-1. Exactly two on each of the two runs through the same service shows that
            // pages from the first run are not carried into the second.
            Assert.Equal(2, Encoding.Latin1.GetString(File.ReadAllBytes(job["filePath"])).Split("BT /F1").Length - 1);
        }
    }

    [Fact]
    public void ExportTypes_MapCodesAndExtensions()
    {
        var storage = App.Get<IStorageService>();
        // Codes 1 to 8 map in this order, and both 6 and 7 give csv.
        Assert.Equal([OutputType.pdf, OutputType.xlsx, OutputType.word, OutputType.ppt, OutputType.html, OutputType.csv, OutputType.csv, OutputType.xls],
            new[] { "1", "2", "3", "4", "5", "6", "7", "8" }.Select(storage.getFileOutputType));
        // Extension lookup ignores case, with DOCX giving word, and maps csvd to csv.
        Assert.Equal([OutputType.csv, OutputType.word, OutputType.xls],
            new[] { "csvd", "DOCX", "xls" }.Select(storage.getFileOutputTypeFromExtension));
        // An unknown code or extension throws 400 from either method.
        Assert.Equal(400, Assert.Throws<CustomExeption>(() => storage.getFileOutputType("ZIP")).StatusCode);
        Assert.Equal(400, Assert.Throws<CustomExeption>(() => storage.getFileOutputTypeFromExtension("exe")).StatusCode);
    }

    [Fact]
    public void SetReportFileName_PlacesAndNamesTheFiles()
    {
        string user = "user-" + Guid.NewGuid().ToString("N");
        // Adds two folders for a fresh user, with Sales under Home through ParentFolderId.
        var parent = Db.Add(new Folder(user, "Home", 1, "/" + user, DateTime.Now, DateTime.Now));
        var folder = Db.Add(new Folder(user, "Sales", 1, "/" + user + "/Sales", DateTime.Now, DateTime.Now) { ParentFolderId = parent.Id });
        var storage = App.Get<IStorageService>();

        var scheduled = new Dictionary<string, string>
        {
            [ReportConstants.ASUSER] = user, [ReportConstants.FOLDERID] = folder.Id.ToString(), [ReportConstants.REPORTNAME] = "Daily",
            ["customReportName"] = "", ["customTimestampEnabled"] = "False",
        };
        // With false and no custom name, FOLDERPATH is the user plus the chosen folder's own name
        // only (Home does not appear), and both the saved and zip names are the plain report name.
        storage.setReportFileName(scheduled, false);
        Assert.Equal(user + "/Sales/", scheduled[ReportConstants.FOLDERPATH]);
        Assert.Equal(("Daily", "Daily"), (scheduled[ReportConstants.SAVEDREPORTNAME], scheduled[ReportConstants.ZIPREPORTNAME]));
        // The generation stamp is written in StorageService.DateTimeFormat, and the test checks
        // that it parses back to within a minute of now.
        var generated = DateTime.ParseExact(scheduled[ReportConstants.REPORTGENERATEDATETIME], StorageService.DateTimeFormat, null);
        Assert.True(Math.Abs((DateTime.Now - generated).TotalMinutes) < 1);
        Assert.Equal("Home", storage.getParentPath(user, folder.Id.ToString()).ParentFolderName);

        var custom = new Dictionary<string, string>(scheduled)
        {
            ["customReportName"] = "Custom", ["customTimestampEnabled"] = "True", ["dateFormat"] = "yyyyMMdd",
            [ReportConstants.IS_MULTI_REPORT] = "True", [ReportConstants.FILTERVALUE] = "West",
        };
        // With true, FOLDERPATH drops the folder and keeps only the user. The custom name with the
        // timestamp enabled becomes Custom_ plus today in dateFormat. As a multi report, the
        // FILTERVALUE West is appended to the saved name only, not to the zip name.
        storage.setReportFileName(custom, true);
        Assert.Equal(user + "/", custom[ReportConstants.FOLDERPATH]);
        Assert.Equal($"Custom_{DateTime.Now:yyyyMMdd}", custom[ReportConstants.ZIPREPORTNAME]);
        Assert.Equal($"Custom_{DateTime.Now:yyyyMMdd}_West", custom[ReportConstants.SAVEDREPORTNAME]);
    }

    [Fact]
    public void SaveGeneratedReportName_ZipsCombinedAndEncryptedRuns()
    {
        // Base job: export code 1, no encryption, combined mail and a saved name containing a
        // semicolon. The folder id is 0 and the stamp is in month-day-year_hour_minute_second
        // form.
        var job = new Dictionary<string, string>
        {
            [ReportConstants.EXPORTTYPE] = "1", ["isEncryptionEnabled"] = "false", [ReportConstants.SEPARATEMAIL] = "False",
            [ReportConstants.EXPORTLENGTH] = "3", [ReportConstants.SAVEDREPORTNAME] = "Daily;East", [ReportConstants.CONFIGID] = "-7",
            [ReportConstants.JOBID] = "8", [ReportConstants.FOLDERID] = "0", [ReportConstants.FOLDERPATH] = "alice/",
            [ReportConstants.REPORTGENERATEDATETIME] = "03-15-2026_14_05_09", ["filePath"] = "/reports/alice/Daily_1.zip",
        };
        // Saves a copy of the job with the overrides applied and returns the stored file name. It
        // also checks that the stamp was parsed into created_date and that folder id 0 was stored
        // as null.
        string Saved(Dictionary<string, string> changes)
        {
            var data = new Dictionary<string, string>(job);
            foreach (var change in changes) data[change.Key] = change.Value;
            long id = App.Get<IRepositoryService>().SaveGeneratedReportName(data);
            using var db = Db.Context();
            var row = db.GeneratedReport.Single(x => x.gen_report_id == id);
            Assert.Equal((new DateTime(2026, 3, 15, 14, 5, 9), (long?)null), (row.created_date, row.folder_id));
            return row.gen_report_name!;
        }

        // The semicolon is URL-encoded as %3B. A combined run stores .zip, and separate mail uses
        // the export type's extension, with 1 giving .pdf and 8 giving .xls. With encryption the
        // stored name is the file name from filePath, Daily_1.zip.
        Assert.Equal("Daily%3BEast.zip", Saved(new()));
        Assert.Equal("Daily%3BEast.pdf", Saved(new() { [ReportConstants.SEPARATEMAIL] = "True" }));
        Assert.Equal("Daily%3BEast.xls", Saved(new() { [ReportConstants.EXPORTTYPE] = "8", [ReportConstants.SEPARATEMAIL] = "True" }));
        Assert.Equal("Daily_1.zip", Saved(new() { ["isEncryptionEnabled"] = "true", [ReportConstants.SEPARATEMAIL] = "True" }));
    }

    /// <summary>
    /// The same now is passed as both time arguments, and the end time lies a year after the start,
    /// so no case here reaches it.
    /// </summary>
    static DateTime Monthly(string schedule, DateTime start, DateTime now) => MonthlyNextRunDate.SetRunDate(
        new ScheduledJobConfig { StartTime = start, EndTime = start.AddYears(1), ScheduleData = schedule }, now, now);

    [Fact]
    public void MonthlyRunDates_FirstWeekdayAndWeekendDay()
    {
        // In these schedules day 1 asks for a weekday, day 2 for a weekend day and day 0 for any
        // day. dayNumber picks which one in the month, with -1 meaning the last. Every result
        // keeps the start's 09:00 time of day.
        string firstWeekday = "{\"interval\":1,\"day\":1,\"dayNumber\":1}";
        // 1 August 2026 is a Saturday, 1 June 2026 a Monday, 1 September 2026 a Tuesday.
        Assert.Equal(new DateTime(2026, 8, 3, 9, 0, 0), Monthly(firstWeekday, new DateTime(2026, 8, 1, 9, 0, 0), new DateTime(2026, 7, 15)));
        // When the first of the month already is a weekday, the run stays on it.
        Assert.Equal(new DateTime(2026, 6, 1, 9, 0, 0), Monthly(firstWeekday, new DateTime(2026, 5, 1, 9, 0, 0), new DateTime(2026, 5, 20)));
        // day 2 asks for the first weekend day, so from a Tuesday the 1st the run lands on
        // Saturday the 5th.
        Assert.Equal(new DateTime(2026, 9, 5, 9, 0, 0), Monthly("{\"interval\":1,\"day\":2,\"dayNumber\":1}", new DateTime(2026, 9, 1, 9, 0, 0), new DateTime(2026, 8, 20)));
        // The last day of a leap February; the 31st after a short month; the 20th of a later start's month.
        Assert.Equal(new DateTime(2028, 2, 29, 9, 0, 0), Monthly("{\"interval\":1,\"day\":0,\"dayNumber\":-1}", new DateTime(2028, 2, 1, 9, 0, 0), new DateTime(2028, 2, 10)));
        // now is midnight of the 31st, earlier than the 09:00 run, so that same day is still
        // returned.
        Assert.Equal(new DateTime(2026, 3, 31, 9, 0, 0), Monthly("{\"interval\":1,\"offset\":31}", new DateTime(2026, 1, 31, 9, 0, 0), new DateTime(2026, 3, 31)));
        // interval 2 counts from the start's month. now lies before it, so the first run is in the
        // start's own month, on the 20th after the start on the 10th.
        Assert.Equal(new DateTime(2027, 1, 20, 9, 0, 0), Monthly("{\"interval\":2,\"offset\":20}", new DateTime(2027, 1, 10, 9, 0, 0), new DateTime(2026, 12, 13)));
    }

    [Fact]
    public void WeeklyAndDailyRunDates_CountSundayAsDayOne()
    {
        var service = App.Get<BirtReportService>();
        // The method is non-public and is called with now, start and the parsed schedule.
        var weekly = service.GetType().GetMethod("SetWeeklyRunDate", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // Monday 14 December 2026, weekDay "0,2" (Monday and Wednesday): next is Wednesday.
        var next = (DateTime)weekly.Invoke(service, [new DateTime(2026, 12, 14, 12, 0, 0), new DateTime(2026, 1, 1, 0, 0, 0), JObject.Parse("{\"weekDay\":\"0,2\",\"interval\":1}")])!;
        // The start's time of day is 00:00, so the result is Wednesday at midnight.
        Assert.Equal(new DateTime(2026, 12, 16), next);
        // Before the start time of day, Monday itself; at 23:00 and later the start is no later than now.
        var now = DateTime.Now;
        // Worked case: at 10:30 the start is 11:30 and Monday 11:30 is expected. From 23:00 on,
        // the hour is capped at 23, so the start is not later than the clock and Wednesday is
        // expected.
        var start = new DateTime(2026, 1, 1, Math.Min(now.Hour + 1, 23), now.Minute, 0);
        next = (DateTime)weekly.Invoke(service, [new DateTime(2026, 12, 14, 12, 0, 0), start, JObject.Parse("{\"weekDay\":\"0,2\",\"interval\":1}")])!;
        Assert.Equal(new DateTime(2026, 12, now.Hour < 23 ? 14 : 16, start.Hour, start.Minute, 0), next);

        var check = service.GetType().GetMethod("CheckAndUpdateConfigStatus", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // weekDays true with interval 1 is a weekday-only daily schedule. From Friday the next run
        // is three days on, from Saturday two, and otherwise the next day, always at midnight
        // because start_time is today.
        var config = Db.Config(change: c => c.schedule_data = "{\"weekDays\":true,\"interval\":1}");
        var job = new Dictionary<string, string>();
        // The arguments are the config id as a long, two zeros and the dictionary that receives
        // NEXTSCHEDULERUN.
        check.Invoke(service, [(long)config.config_id, 0, 0, job]);
        int days = DateTime.Today.DayOfWeek switch { DayOfWeek.Friday => 3, DayOfWeek.Saturday => 2, _ => 1 };
        Assert.Equal(DateTime.Today.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss"), job[ReportConstants.NEXTSCHEDULERUN]);

        // A CUSTOM schedule with no interval stays at its past start time.
        var custom = Db.Config(change: c => { c.frequency = "CUSTOM"; c.schedule_data = "{}"; c.start_time = DateTime.Today.AddDays(-1); });
        var customJob = new Dictionary<string, string>();
        // The call runs on its own task with a ten-second limit, so a schedule that never advances
        // fails the test instead of hanging it.
        Assert.True(Task.Run(() => check.Invoke(service, [(long)custom.config_id, 0, 0, customJob])).Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"), customJob[ReportConstants.NEXTSCHEDULERUN]);
    }

    [Fact]
    public void CompressFile_WithAndWithoutThePasswordTheJarDecrypts()
    {
        string folder = Directory.CreateTempSubdirectory().FullName, file = Path.Combine(folder, "report.csv");
        File.WriteAllText(file, "a,b");
        var engine = App.Get<IReportEngineCore>();

        // The password is passed base64-encoded. The entry then refuses plain extraction but opens
        // with the decoded text.
        string locked = engine.CompressFile([file], Path.Combine(folder, "locked.zip"), false, true, Convert.ToBase64String(Encoding.UTF8.GetBytes("s3cret")));
        using (var zip = Ionic.Zip.ZipFile.Read(locked))
        {
            Assert.Throws<BadPasswordException>(() => zip["report.csv"].Extract(Stream.Null));
            zip["report.csv"].ExtractWithPassword(Stream.Null, "s3cret");
        }
        // With encryption off and no password, the entry extracts as the original content.
        string open = engine.CompressFile([file], Path.Combine(folder, "open.zip"), false, false);
        using (var zip = Ionic.Zip.ZipFile.Read(open))
        {
            var content = new MemoryStream();
            zip["report.csv"].Extract(content);
            Assert.Equal("a,b", Encoding.UTF8.GetString(content.ToArray()));
        }
    }

    [Fact]
    public void ReportHelpers_CsvToJsonAndPivot()
    {
        // A quoted field keeps its comma, an empty last field becomes an empty string, and the
        // final newline adds no row.
        var rows = JArray.Parse(ReportHelpers.CSVJsonContent("Region,Note\nWest,\"a, b\"\nEast,\n", ","));
        Assert.Equal("[{\"Region\":\"West\",\"Note\":\"a, b\"},{\"Region\":\"East\",\"Note\":\"\"}]", rows.ToString(Newtonsoft.Json.Formatting.None));

        var table = new DataTable();
        table.Columns.Add("Region");
        table.Columns.Add("Measure_Names");
        table.Columns.Add("Measure_Values");
        foreach (var row in new[] { ("West", "Sales", "10"), ("West", "Profit", "2"), ("East", "Sales", "7"), ("East", "Profit", "1") })
        {
            table.Rows.Add(row.Item1, row.Item2, row.Item3);
        }
        // Pivots on Measure_Names: each listed column is repeated once per measure value, with
        // that value as a suffix in the order first seen (Sales, then Profit). The four input rows
        // become two.
        var pivoted = JArray.Parse(ReportHelpers.DataTableToJsonObj(ReportHelpers.PivotTable(table, "Measure_Names", ["Region", "Measure_Values"])));
        Assert.Equal("[{\"Region_Sales\":\"West\",\"Measure_Values_Sales\":\"10\",\"Region_Profit\":\"West\",\"Measure_Values_Profit\":\"2\"},"
            + "{\"Region_Sales\":\"East\",\"Measure_Values_Sales\":\"7\",\"Region_Profit\":\"East\",\"Measure_Values_Profit\":\"1\"}]",
            pivoted.ToString(Newtonsoft.Json.Formatting.None));
    }

    /// <summary>
    /// A report with a detail report band per data member, each listing its rows' Name.
    /// </summary>
    static XtraReport Listing(int rows, params string[] members)
    {
        // Builds one JSON array per member, with rows named member-1 up to member-rows, so the
        // exported cells can be checked by their text.
        var data = new JObject(members.Select(m => new JProperty(m, new JArray(Enumerable.Range(1, rows).Select(i => new JObject { ["Name"] = $"{m}-{i}" })))));
        var source = new JsonDataSource { JsonSource = new CustomJsonSource(data.ToString()) };
        source.Fill();
        var report = new XtraReport { DataSource = source };
        foreach (string member in members)
        {
            var detail = new DetailBand();
            var label = new XRLabel();
            label.ExpressionBindings.Add(new ExpressionBinding("Text", "[Name]"));
            detail.Controls.Add(label);
            var band = new DetailReportBand { DataMember = member, DataSource = source };
            band.Controls.Add(detail);
            report.Bands.Add(band);
        }
        return report;
    }

    [Fact]
    public void CustomExcelExport_PutsEachDetailBandOnASheet()
    {
        var workbook = new DevExpress.Spreadsheet.Workbook();
        // Each DetailReportBand becomes its own worksheet in band order, and the rows are written
        // from the top-left cell down.
        workbook.LoadDocument(new MemoryStream(new CustomExcelExport().ExportToExcel(Listing(2, "Orders", "Returns"))));
        var sheets = workbook.Worksheets.ToList();
        Assert.Equal(2, sheets.Count);
        Assert.Equal(["Orders-1", "Orders-2"], new[] { 0, 1 }.Select(r => sheets[0].Cells[r, 0].Value.TextValue));
        Assert.Equal("Returns-2", sheets[1].Cells[1, 0].Value.TextValue);
    }

    [Fact]
    public void CustomPPTExport_GivesOneSlidePerPage()
    {
        // CreateDocument must run before Pages is read. Fifty rows give two pages, and the pptx
        // archive must hold one slide XML entry for each.
        var report = Listing(50, "Orders");
        report.CreateDocument();
        using var presentation = new ZipArchive(new MemoryStream(new CustomPPTExport().GetPPTBytes(report, "doc")));
        Assert.Equal(2, report.Pages.Count);
        Assert.Equal(2, presentation.Entries.Count(e => e.FullName.StartsWith("ppt/slides/slide") && e.FullName.EndsWith(".xml")));
    }
}
