// Stand-in for the main server's delivery endpoints that AppConfigConstants names: it sends no
// mail and reaches no SFTP server. POST /sftp/upload ({SiteName, FilePath, SftpIds}) copies the
// file into <outbox>/sftp/<id>/ for each SFTP id; POST /mail/send ({gen_id}) writes the request
// to <outbox>/mail/<gen_id>.json. Each answers {isSuccess, Message} from what it did; a missing
// file or id fails with 400.
// Start: dotnet run --project stubs/DeliveryServer --urls http://127.0.0.1:5102 --outbox <folder>
using System.Text.Json;

var app = WebApplication.Create(args);
string outbox = Path.GetFullPath(app.Configuration["outbox"] ?? Path.Combine(app.Environment.ContentRootPath, "outbox"));

IResult Answer(bool success, string message) => success
    ? Results.Ok(new { isSuccess = true, Message = message })
    : Results.BadRequest(new { isSuccess = false, Message = message });

app.MapPost("/sftp/upload", (UploadRequest request) =>
{
    var ids = (request.SftpIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (!File.Exists(request.FilePath) || ids.Length == 0)
    {
        return Answer(false, ids.Length == 0 ? "No SFTP id given" : "File not found: " + request.FilePath);
    }
    foreach (string id in ids)
    {
        string folder = Directory.CreateDirectory(Path.Combine(outbox, "sftp", id)).FullName;
        File.Copy(request.FilePath, Path.Combine(folder, Path.GetFileName(request.FilePath)), true);
    }
    return Answer(true, $"Uploaded {Path.GetFileName(request.FilePath)} to SFTP {string.Join(", ", ids)}");
});

app.MapPost("/mail/send", (MailRequest request) =>
{
    if (string.IsNullOrEmpty(request.gen_id))
    {
        return Answer(false, "No generated report id given");
    }
    string folder = Directory.CreateDirectory(Path.Combine(outbox, "mail")).FullName;
    File.WriteAllText(Path.Combine(folder, request.gen_id + ".json"), JsonSerializer.Serialize(request));
    return Answer(true, "Mail queued for generated report " + request.gen_id);
});

app.Run();

record UploadRequest(string? SiteName, string? FilePath, string? SftpIds);
record MailRequest(string? gen_id);
