// The host's part: builds an ASP.NET Core host around the library, as the news back end does,
// then runs each job on the articles, date range and workflow states given on the command line.
//   dotnet run --project example -- ARTICLES.json FROM TO "STATE,STATE" OUT_FOLDER
using System.Globalization;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.ExtendBusiness;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs;
using GALREVAN.NewsMng.ExtendDb;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using SqlServerStandIn;

// Exit code 2 marks wrong usage. Nothing is read or created before the count of arguments is
// checked.
if (args.Length != 5)
{
    Console.Error.WriteLine("usage: Example ARTICLES.json FROM TO \"STATE,STATE\" OUT_FOLDER   (dates as yyyy-MM-dd)");
    return 2;
}
// The JSON's Articles and Categories arrays fill one InMemoryNewsBusiness, and that single
// instance is registered under three business interfaces below, so every service reads the same
// data.
var business = JsonConvert.DeserializeObject<InMemoryNewsBusiness>(File.ReadAllText(args[0]));
// Invariant culture makes yyyy-MM-dd parse the same on any machine. A value that does not parse
// throws before the host is built.
var from = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
var to = DateTime.Parse(args[2], CultureInfo.InvariantCulture);
// An argument such as "A, ,B" gives the two states A and B, because entries are trimmed and empty
// ones dropped.
var states = args[3].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
// CreateDirectory also accepts a folder that already exists, and FullName makes the paths that
// Write prints absolute.
var outFolder = Directory.CreateDirectory(args[4]).FullName;
// A fixed application id lets each read below find the rows that the save before it stored under
// the same id.
var applicationId = Guid.Parse("0b5e2f6a-1c3d-4e5f-8a9b-7c6d5e4f3a21");

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    ContentRootPath = AppContext.BaseDirectory,
    WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot"),
});
// Port 0 lets the system pick any free port. The run makes no HTTP requests; it needs the host
// only for its services and the Hangfire server.
builder.WebHost.UseUrls("http://127.0.0.1:0");
builder.Services.RegisterNewsMngExtendComponents(builder.Configuration);
builder.Services.AddSingleton<IArticleService>(business);
builder.Services.AddSingleton<ICategoryService>(business);
builder.Services.AddSingleton<IArticleRepository>(business);
// Jobs are kept only in memory and vanish with the process. The monitoring API used after the job
// is queued is read from this storage.
builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
builder.Services.AddHangfireServer();
// SQLite stands in for SQL Server (stubs/SqlServerStandIn.cs); each run starts on an empty database.
builder.Services.UseSqliteInPlaceOfSqlServer<NewsMngExtendDbContext>(builder.Configuration["NewsExtendDBSettings:ConnectionString"]);
var app = builder.Build();
// The context gets a scope of its own, which is disposed before the host starts. Deleting and then
// creating leaves tables that match the current model and hold no rows from an earlier run.
using (var scope = app.Services.CreateScope())
{
    var database = scope.ServiceProvider.GetRequiredService<NewsMngExtendDbContext>().Database;
    database.EnsureDeleted();
    database.EnsureCreated();
}
// Starting the host starts the Hangfire server, and the queued job below can only finish while it
// runs.
await app.StartAsync();

var requestScope = app.Services.CreateScope();
var statisticService = requestScope.ServiceProvider.GetRequiredService<IETLArticleStatisticByPublishStartDateService>();
var reportService = requestScope.ServiceProvider.GetRequiredService<IETLArticleReportByWorkflowStateService>();
var monthlyService = requestScope.ServiceProvider.GetRequiredService<IETLArticleStatisticService>();
var reportQuery = new ETLArticleReportByWorkflowStateQueryModel { PublishStartDateFrom = from, PublishStartDateTo = to, WorkflowStates = states };
void PrintReport(string title, List<GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState> rows)
{
    Console.WriteLine($"{title}: {rows.Count} categories");
    foreach (var row in rows)
    {
        Console.WriteLine($"  {row.CategoryName}: total {row.TotalAmount}, published {row.DaXuatBan}, drafting {row.DangSoanThao}, withdrawn {row.BiGoXuatBan}, returned {row.BiTraLai}");
    }
}

// The save has to come first: the database starts empty, and the read that follows sees only rows
// saved under this application id.
await statisticService.SaveAsync(applicationId,
    new ETLArticleStatisticByPublishStartDateRequestModel { PublishStartDateFrom = from, PublishStartDateTo = to });
var statistics = await statisticService.GetAllAsync(applicationId,
    new ETLArticleStatisticByPublishStartDateQueryModel { WorkflowStates = states });
Console.WriteLine($"Per-article statistics in the states given: {statistics.Content.Count()} (pages: {statistics.TotalPages})");
foreach (var row in statistics.Content)
{
    Console.WriteLine($"  {row.PublishStartDate:yyyy-MM-dd} {row.Name} | {row.MainCategoryName} | {row.WorkflowState} | {row.PageViews} views");
}

// The read uses the same query as the save, and stored rows are matched on their exact From and To
// values, so it returns the rows just saved.
PrintReport("Workflow-state report saved", await reportService.SaveAsync(applicationId, reportQuery));
PrintReport("Workflow-state report read", await reportService.GetAsync(applicationId, reportQuery));

reportService.JobSaveAsync(applicationId, from);
var monitoring = JobStorage.Current.GetMonitoringApi();
// The loop polls every 100 ms, at most 300 times (about 30 seconds), until some job has succeeded
// or failed. After that limit the run goes on and prints whatever counts there are.
for (var waited = 0; monitoring.SucceededListCount() + monitoring.FailedCount() == 0 && waited < 300; waited++)
{
    await Task.Delay(100);
}
Console.WriteLine($"Nightly job for {from:yyyy-MM-dd}: {monitoring.SucceededListCount()} succeeded, {monitoring.FailedCount()} failed");
// Stored reports are matched on exact From and To, so here any time of day in FROM is cut to
// midnight. Only a report saved for that one day, with midnight on both ends, is found.
PrintReport("  its stored report", await reportService.GetAsync(applicationId,
    new ETLArticleReportByWorkflowStateQueryModel { PublishStartDateFrom = from.Date, PublishStartDateTo = from.Date }));

// Only the month and year of FROM are used; TO plays no part in the monthly statistics.
var month = new ETLArticleStatisticcsQueryModel { Month = from.Month, Year = from.Year };
await monthlyService.SaveAsync(applicationId, month);
var monthly = await monthlyService.GetAsync(applicationId, month);
Console.WriteLine($"Monthly statistics {monthly.Month}/{monthly.Year} ({monthly.CategoryName}): published {monthly.DaxuatBan}, drafting {monthly.DangSoanThao}, withdrawn {monthly.BiGoXuatBan}, returned {monthly.BiTraLai}");

async Task Write(string name, Task<MemoryStream> export)
{
    // ToArray copies the whole buffer whatever the stream's Position is, so the bytes written do
    // not depend on where the export left it.
    await File.WriteAllBytesAsync(Path.Combine(outFolder, name), (await export).ToArray());
    Console.WriteLine($"Wrote {Path.Combine(outFolder, name)}");
}
await Write("ArticlesReport.xlsx", reportService.ExportExcelArticlesReport(applicationId, reportQuery));
await Write("ArticlesReport.docx", reportService.ExportDocxArticlesReport(applicationId, reportQuery));
await Write("ArticleStatistics.xlsx", reportService.ExportETLArticleStatisticByPublishStartDate(applicationId,
    new ETLArticleStatisticByPublishStartDateQueryModel { WorkflowStates = states }));

requestScope.Dispose();
await app.StopAsync();
await app.DisposeAsync();
return 0;
