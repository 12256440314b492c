/*
 * Runs the Tableau engine, built on a single ReportDbContext, against the Tableau server at
 * Db.TableauServer and its fixed workbook data. The tests cover sign-in and the token written back
 * into the job data, filtered view data keyed by view id, workbook and view listing, images, group
 * members and their emails, a bad token, and connected-app sign-in per site. JobData gives the
 * common starting dictionary: the server of Db.TableauStub, API version 3.4, an empty site name, a
 * user and two view URLs, with filters optional.
 */
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using MeldaRo.TableauEngine;
using Newtonsoft.Json.Linq;
using TelreNix.DAC.Implement;
using ValnoVik.DAC.Implement;
using Xunit;

namespace MeldaRo.Tests;

/// <summary>
/// The Tableau engine against the Tableau Server stand-in (stubs/TableauServer/data).
/// </summary>
public class TableauEngineTests
{
    /// <summary>
    /// All three data-access services share the given context, so a change saved through it, as in
    /// the connected-app test, is seen by the next engine built on it.
    /// </summary>
    static TableauFactoryService Engine(ValnoVik.DAC.Context.ReportDbContext db) =>
        new(new ExportService(db), new ConnectedAppDAC(db), new TabConfigDAC(db));

    static Dictionary<string, string> JobData(string? filters = null) => new()
    {
        [ReportConstants.SERVER] = Db.TableauStub.server, [ReportConstants.APIVERSION] = "3.4",
        [ReportConstants.SITE_NAME] = "", [ReportConstants.ASUSER] = "alice",
        [ReportConstants.VIEWURL] = "Superstore/sheets/Overview,Superstore/sheets/Map",
        [ReportConstants.FILTERDATA] = filters ?? "[]", [ReportConstants.PARAMETERDATA] = "[]",
    };

    [Fact]
    public void FetchData_SignsInWithoutAToken_WritesItBack_AndAppliesFilters()
    {
        using var db = Db.Context();
        var engine = Engine(db);
        // Filter data is a JSON array of name and value pairs. Region West should leave only the
        // West rows of the overview view.
        var jobData = JobData("[{\"name\":\"Region\",\"value\":\"West\"}]");

        // jobData has no USERTOKEN yet, so the call signs in first and writes the token and the
        // site id back into the same dictionary.
        var data = engine.FetchDataFrameInParallelWithIds(jobData, false);

        Assert.False(string.IsNullOrEmpty(jobData[ReportConstants.USERTOKEN]));
        Assert.Equal("a1b2c3d4-0000-4000-8000-000000000001", jobData[ReportConstants.SITEID]);
        var overview = JArray.Parse(data["v-overview"]);
        Assert.Equal(2, overview.Count);
        Assert.All(overview, row => Assert.Equal("West", (string?)row["Region"]));
        // Sales arrives as text, with the thousands separator and two decimals kept.
        Assert.Equal("1,200.50", (string?)overview[0]["Sales"]);
        Assert.Equal("California", (string?)JArray.Parse(data["v-map"]).Single()["State"]);
    }

    [Fact]
    public void WorkbookViews_ListsTheViews_AndIsNullForAnUnknownWorkbook()
    {
        using var db = Db.Context();
        var engine = Engine(db);
        var jobData = engine.SetTableauAuth(JobData());
        string site = jobData[ReportConstants.SITEID], token = jobData[ReportConstants.USERTOKEN];

        // The task's Result is read synchronously. An unknown workbook id gives a null result
        // rather than an exception.
        var workbook = engine.WorkbookViews(Db.TableauStub, "wb-superstore", site, token).Result!.Workbook;
        Assert.Equal("Superstore", workbook.Name);
        Assert.Equal(["Overview", "Map"], workbook.Views.View.Select(v => v.Name));
        Assert.Null(engine.WorkbookViews(Db.TableauStub, "missing", site, token).Result);
        // Fetches the listed views' data in batches, and the first result's text must contain the
        // Profit column.
        Assert.Contains("Profit", engine.GetViewsInParallelInWithBatchesV2(Db.TableauStub, workbook.Views.View, site, token, true).Result.First().Data);
    }

    [Fact]
    public void ABadTokenFailsWith401()
    {
        using var db = Db.Context();
        var jobData = JobData();
        // The site id is preset together with the bad token, so the engine uses the token as given
        // and the server's rejection comes back as 401.
        jobData[ReportConstants.USERTOKEN] = "not-a-token";
        jobData[ReportConstants.SITEID] = "a1b2c3d4-0000-4000-8000-000000000001";
        var ex = Assert.Throws<CustomExeption>(() => Engine(db).FetchDataFrameInParallelWithIds(jobData, false));
        Assert.Equal(401, ex.StatusCode);
    }

    [Fact]
    public void Images_AreKeyedByViewId()
    {
        using var db = Db.Context();
        var engine = Engine(db);
        var keys = engine.SetTableauAuth(JobData());
        // Narrowing to one view makes the image dictionary hold exactly that view's id.
        keys[ReportConstants.VIEWURL] = "Superstore/sheets/Map";

        var images = engine.GetImagesWithIds(keys);

        Assert.Equal(["v-map"], images.Keys);
        // The value is base64 image bytes, and the first byte is the one every PNG file starts
        // with.
        Assert.Equal(0x89, Convert.FromBase64String(images["v-map"])[0]);
    }

    [Fact]
    public void GroupUsersAndTheirEmails()
    {
        using var db = Db.Context();
        var engine = Engine(db);
        var jobData = engine.SetTableauAuth(JobData());

        var users = engine.GetUsersInGroup(jobData, "Sales").ToList();
        // Asks for the group's members plus an unknown user. Each known user maps to its id and
        // email joined by a pipe, and the unknown one maps to an empty string.
        var emails = engine.GetUserEmailAddress(jobData, users.Append("nobody").ToDictionary(u => u, _ => ""));

        Assert.Equal(["alice", "bob"], users);
        Assert.Equal("u-alice|alice@example.com", emails["alice"]);
        Assert.Equal("", emails["nobody"]);
        // An unknown group gives an empty result, not an error.
        Assert.Empty(engine.GetUsersInGroup(jobData, "NoSuchGroup"));
    }

    [Fact]
    public void ConnectedApp_SignsInAsTheJobsUser_WithTheSitesSecret()
    {
        long configId = Db.TableauStub.id;
        // Adds a connected app for the finance site on the active config. With that site name,
        // sign-in goes through the app and yields the second site's id.
        Db.Add(new ConnectedApp { SiteName = "finance", TabConfigId = configId, KidConapp = "app-kid", SecretConnapp = "app-secret-value",
            ClientIdConnapp = "app-client", AdminUsernameConnapp = "admin", CreatedBy = "t", ModifiedBy = "t" });
        using var db = Db.Context();
        var jobData = JobData();
        jobData[ReportConstants.SITE_NAME] = "finance";
        jobData[ReportConstants.VIEWURL] = "Superstore/sheets/Map";

        Engine(db).FetchDataFrameInParallelWithIds(jobData, false);
        Assert.Equal("a1b2c3d4-0000-4000-8000-000000000002", jobData[ReportConstants.SITEID]);

        // The stored secret changes and the token is removed, so the next call must sign in again,
        // and the server rejects the wrong secret with 401.
        db.ConnectedApp.Single(x => x.SiteName == "finance").SecretConnapp = "wrong";
        db.SaveChanges();
        jobData.Remove(ReportConstants.USERTOKEN);
        Assert.Equal(401, Assert.Throws<CustomExeption>(() => Engine(db).FetchDataFrameInParallelWithIds(jobData, false)).StatusCode);
    }
}
