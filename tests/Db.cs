using MeldaRo.Entities.DbModels;
using Microsoft.EntityFrameworkCore;
using ValnoVik.DAC.Context;

namespace MeldaRo.Tests;

/// <summary>
/// The database test.sh creates afresh from schema.sql, which the program under test uses too;
/// each test adds the rows it needs.
/// </summary>
public static class Db
{
    public const string ConnectionString = "Host=127.0.0.1;Database=meldaro_test;Username=meldaro;Password=meldaro";

    public static ReportDbContext Context() =>
        new(new DbContextOptionsBuilder<ReportDbContext>().UseNpgsql(ConnectionString).Options);

    /// <summary>
    /// The active tableau_config of the Tableau Server stand-in that test.sh starts.
    /// </summary>
    public const string TableauServer = "http://127.0.0.1:5101";
    private static readonly Lazy<tableau_config> tableauStub = new(() => TabConfig(TableauServer, status: true));
    public static tableau_config TableauStub => tableauStub.Value;

    public static T Add<T>(T row) where T : class
    {
        using var db = Context();
        db.Add(row);
        db.SaveChanges();
        return row;
    }

    /// <summary>
    /// A DAILY config with every required column filled; change sets what a test needs before it
    /// is saved.
    /// </summary>
    public static Configure Config(string image = "", long? tabConfigId = null, Action<Configure>? change = null)
    {
        var config = new Configure
        {
            image_data = image, view_content_url = "Sales/sheets/Overview", export_type = "1", report_name = "Daily",
            data_source_workbook = "Sales", selected_columns = "", site_name = "", available_parameter_data = "",
            dynamic_csv_delimiter = ",", date_format = "", frequency = "DAILY", start_time = DateTime.Today, end_time = DateTime.Today.AddYears(1),
            tab_config_id = tabConfigId ?? TabConfig("http://127.0.0.1:1").id,
        };
        change?.Invoke(config);
        return Add(config);
    }

    public static tableau_config TabConfig(string server, string authType = "", bool status = false) => Add(new tableau_config
    {
        server = server, name = "Tableau", api_version = "3.4", username = "admin", password = "admin", status = status,
        site_name = "", pat_token_name = "", pat_token_secrete = "", auth_type = authType,
    });
}
