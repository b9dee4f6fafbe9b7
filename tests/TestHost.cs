/*
 * Hosts the service tests. Each TestHost gets its own temporary folder holding a copy of the web
 * root and a SQLite file, builds a WebApplication whose container checks scopes and every
 * registration, and creates the schema at once. Tests seed articles into the shared in-memory
 * business object, resolve services through Get, and dispose the host. Parallel test runs are off
 * for the assembly, since the Hangfire tests set the static JobStorage.Current.
 */
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness;
using GALREVAN.NewsMng.ExtendDb;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SqlServerStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GALREVAN.NewsMng.ExtendBusiness.Tests
{
    /// <summary>
    /// Builds the services as the host does: a NewsExtendDBSettings section,
    /// RegisterNewsMngExtendComponents, the in-memory business layer and a web root that is a
    /// temporary copy of src/wwwroot; SQLite stands in for SQL Server.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Fixed identifiers, so tests can compare stored rows with the application and categories
        /// by value.
        /// </summary>
        public static readonly Guid App = Guid.Parse("6f1c1d8e-2b1a-4a51-9c1e-5b0d7b3f0a11");
        public static readonly Guid Sport = Guid.Parse("11111111-0000-0000-0000-000000000001");
        public static readonly Guid Culture = Guid.Parse("22222222-0000-0000-0000-000000000002");

        /// <summary>
        /// A fresh folder per host keeps each test's database and templates apart, so a test may
        /// overwrite or delete a template without affecting another.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("newsmng-").FullName;
        private readonly WebApplication _app;
        private readonly List<IServiceScope> _scopes = new List<IServiceScope>();

        public InMemoryNewsBusiness Business { get; } = new InMemoryNewsBusiness();
        public string WebRoot => Path.Combine(_folder, "wwwroot");

        public TestHost()
        {
            // Copies every file under the output's wwwroot, keeping relative paths, into this
            // host's WebRoot.
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "wwwroot"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(WebRoot, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "wwwroot"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { WebRootPath = WebRoot });
            var connectionString = $"Data Source={Path.Combine(_folder, "news.db")}";
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string> { ["NewsExtendDBSettings:ConnectionString"] = connectionString });
            builder.Services.RegisterNewsMngExtendComponents(builder.Configuration);
            // One in-memory object backs all three business interfaces, so whatever a test adds to
            // Business is what the services read.
            builder.Services.AddSingleton<IArticleService>(Business);
            builder.Services.AddSingleton<ICategoryService>(Business);
            builder.Services.AddSingleton<IArticleRepository>(Business);
            builder.Services.UseSqliteInPlaceOfSqlServer<NewsMngExtendDbContext>(connectionString);
            // ValidateOnBuild makes Build fail if a registered service cannot be built;
            // ValidateScopes makes resolving a scoped service from the root provider throw.
            builder.Host.UseDefaultServiceProvider(options => options.ValidateScopes = options.ValidateOnBuild = true);
            _app = builder.Build();
            using var scope = Scope();
            scope.ServiceProvider.GetRequiredService<NewsMngExtendDbContext>().Database.EnsureCreated();
        }

        public IServiceProvider Services => _app.Services;

        public IServiceScope Scope() => _app.Services.CreateScope();

        /// <summary>Resolves T in a scope of its own, as a host request would; the scope ends with the host.</summary>
        public T Get<T>()
        {
            _scopes.Add(Scope());
            return _scopes[^1].ServiceProvider.GetRequiredService<T>();
        }

        public ArticleResponseModel AddArticle(Guid? category, string state, DateTime published, string status = null, string type = "news")
        {
            var article = new ArticleResponseModel
            {
                Id = Guid.NewGuid(),
                Title = $"<b>Article</b> {Business.Articles.Count + 1}",
                SeoUri = "",
                Type = type,
                MainCategoryId = category,
                MainCategoryName = category == Sport ? "Thể thao" : category == Culture ? "Văn hóa" : null,
                StorylineType = 2,
                StorylineTypeName = "Sự kiện",
                Authors = new List<ArticleAuthorModel> { new ArticleAuthorModel { UserId = Guid.NewGuid(), AuthorName = "Lan", AuthorPseudonym = "L." } },
                PageViews = 7,
                PublishStartDate = published,
                WorkflowState = state,
                WorkflowStatus = status,
            };
            // The list holds this same object, so changes a test makes to the returned article
            // later reach the services.
            Business.Articles.Add(article);
            return article;
        }

        public void Dispose()
        {
            // Scopes go first, and SQLite pools are cleared before the folder is deleted, because
            // pooled connections can still hold the database file open.
            _scopes.ForEach(scope => scope.Dispose());
            _app.DisposeAsync().AsTask().Wait();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }
    }
}
