/*
 * Tests the per-article statistic kept by publish start date. SaveAsync copies a date range's
 * articles into stored rows, replacing those it stored for that range before, and GetAllAsync
 * filters, sorts and pages them. The repository's SQL Server condition text is checked through a
 * subclass. The Excel export comes from the workflow-state report service, and the page-view
 * lookup is called on input that needs no database.
 */
using ClosedXML.Excel;
using GALREVAN.Framework.Constants;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.NewsMng.ExtendBusiness.Tests
{
    public class StatisticByPublishStartDateTests : IDisposable
    {
        /// <summary>
        /// Both bounds are midnight dates, yet the article at 23:00 on December 31 is kept, so To
        /// covers its whole day.
        /// </summary>
        private static readonly ETLArticleStatisticByPublishStartDateRequestModel December = new ETLArticleStatisticByPublishStartDateRequestModel
        {
            PublishStartDateFrom = new DateTime(2026, 12, 1),
            PublishStartDateTo = new DateTime(2026, 12, 31),
        };
        private readonly TestHost _host = new TestHost();

        private IETLArticleStatisticByPublishStartDateService Service => _host.Get<IETLArticleStatisticByPublishStartDateService>();

        private List<ExtendEntities.ETLArticleStatisticByPublishStartDate> StoredRows()
        {
            using var scope = _host.Scope();
            return scope.ServiceProvider.GetRequiredService<NewsMngExtendDbContext>().ETLArticleStatisticByPublishStartDates.AsNoTracking().OrderBy(x => x.PublishStartDate).ToList();
        }

        [Fact]
        public async Task RebuildStoresTheRangeArticlesAndReplacesThemAgain()
        {
            var first = _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 5, 9, 0, 0));
            var moved = _host.AddArticle(TestHost.Culture, "Đang soạn thảo", new DateTime(2026, 11, 30));
            var leaving = _host.AddArticle(TestHost.Culture, "Đang soạn thảo", new DateTime(2026, 12, 20));
            var noViews = _host.AddArticle(null, "Đang soạn thảo", new DateTime(2026, 12, 31, 23, 0, 0));
            noViews.PageViews = null;
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2027, 1, 1));

            await Service.SaveAsync(TestHost.App, December);
            var rows = StoredRows();

            // The three December articles are kept in date order, and the November 30 and January
            // 1 ones are left out; the article with no category still gets a row.
            Assert.Equal(new[] { first.Id, leaving.Id, noViews.Id }, rows.Select(x => x.Id));
            var row = rows[0];
            // The <b> markup of the title is gone from Name, the creator is the internal system
            // user, and the integer StorylineType 2 is stored as the text "2".
            Assert.Equal(("Article 1", TestHost.App, Constants.UserConstants.InternalSystemUserId, "Lan", "2", 7), (row.Name, row.ApplicationId, row.CreatedByUserId.Value, Assert.Single(row.Authors).AuthorName, row.StorylineType, row.PageViews.Value));
            // Without page views and without a link the lookup answers 0 on its own.
            Assert.Equal(0, rows[2].PageViews);

            // These are the objects the in-memory business layer holds, so moving their dates
            // changes what the next save reads.
            moved.PublishStartDate = new DateTime(2026, 12, 2);
            leaving.PublishStartDate = new DateTime(2026, 11, 29);
            await Service.SaveAsync(TestHost.App, December);

            // The second save drops the article that left December and adds the one that moved in,
            // so the range's earlier rows are replaced, not merged.
            Assert.Equal(new[] { moved.Id, first.Id, noViews.Id }, StoredRows().Select(x => x.Id));
        }

        [Fact]
        public async Task RebuildLooksMissingPageViewsUpByLink()
        {
            // Page views of 0 with a non-empty link send the save to the link lookup, unlike null
            // page views with an empty link.
            var article = _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 5));
            (article.PageViews, article.SeoUri) = (0, "/the-sport-article");

            // The lookup is SQL Server's stored procedure, which SQLite refuses.
            var refused = await Assert.ThrowsAsync<SqliteException>(() => Service.SaveAsync(TestHost.App, December));
            Assert.Contains("EXEC", refused.Message);
        }

        [Fact]
        public async Task ListFiltersAndPagesWithDefaultsAndSortsByName()
        {
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 5)).Title = "Chim";
            _host.AddArticle(TestHost.Sport, "Đang soạn thảo", new DateTime(2026, 12, 6)).Title = "An";
            _host.AddArticle(TestHost.Sport, "Chờ BTV biên tập", new DateTime(2026, 12, 7)).Title = "Bò";
            _host.AddArticle(TestHost.Culture, "Đã xuất bản", new DateTime(2026, 12, 8)).Title = "Dê";
            await Service.SaveAsync(TestHost.App, December);

            var all = new ETLArticleStatisticByPublishStartDateQueryModel();
            // With no filters every row of the application comes back, sorted by Name: An, Bò,
            // Chim, Dê.
            Assert.Equal(new[] { "An", "Bò", "Chim", "Dê" }, (await Service.GetAllAsync(TestHost.App, all)).Content.Select(x => x.Name));
            // GetAllAsync writes its defaults, page size 20 and page 1, into the query model it
            // was given.
            Assert.Equal((20, 1), (all.PageSize, all.CurrentPage));
            Assert.Empty((await Service.GetAllAsync(Guid.NewGuid(), new ETLArticleStatisticByPublishStartDateQueryModel())).Content);

            var narrowed = await Service.GetAllAsync(TestHost.App, new ETLArticleStatisticByPublishStartDateQueryModel
            {
                MainCategoryId = TestHost.Sport,
                PublishStartDateFrom = new DateTime(2026, 12, 5),
                PublishStartDateTo = new DateTime(2026, 12, 6),
                WorkflowStates = new List<string> { "Đã xuất bản", "Đang soạn thảo", "Chờ BTV biên tập" },
                PageSize = 1,
                CurrentPage = 2,
            });
            // Worked paging: Sport between December 5 and 6 leaves Chim (5th) and An (6th), with
            // Bò on the 7th outside. Sorted by name that is An, Chim, so page 2 of size 1 holds
            // Chim and there are 2 pages.
            Assert.Equal("Chim", Assert.Single(narrowed.Content).Name);
            Assert.Equal(2, narrowed.TotalPages);
        }

        /// <summary>
        /// Exposes the repository's protected SQL builders; the base gets null for all three
        /// dependencies, and only the text builders are called.
        /// </summary>
        private class SqlText : ETLArticleStatisticByPublishStartDateRepository
        {
            public SqlText() : base(null, null, null)
            {
            }

            public Task<string> Where(ETLArticleStatisticByPublishStartDateQueryModel query, Dictionary<string, dynamic> parameters) =>
                BuildQueryExpression(TestHost.App, query, parameters);

            public string Search(IEnumerable<string> keywords, Dictionary<string, dynamic> parameters) => BuildSearchExpression(keywords, parameters);
        }

        [Fact]
        public async Task SqlServerConditionsCarryEachFilterAsParameter()
        {
            var parameters = new Dictionary<string, dynamic>();
            // With no filters the condition holds only the application; 0<1 is always true, and
            // each filter follows it as an AND clause.
            Assert.Equal("0<1 AND [ApplicationId] = @ApplicationId ", await new SqlText().Where(new ETLArticleStatisticByPublishStartDateQueryModel(), parameters));
            Assert.Equal(new[] { "@ApplicationId" }, parameters.Keys);

            var author = Guid.NewGuid();
            parameters.Clear();
            var where = await new SqlText().Where(new ETLArticleStatisticByPublishStartDateQueryModel
            {
                AuthorId = author,
                AuthorName = "Lan",
                AuthorPseudonym = "L.",
                StorylineType = "2",
                WorkflowStates = new List<string> { "Đã xuất bản", "Đang soạn thảo" },
                ListTextSearch = new List<string> { "bóng" },
            }, parameters);

            // The author filters sit inside a subquery over the JSON authors column. Keywords
            // match Name or Uri, and the workflow states become a numbered IN list placed last.
            // Every value travels as a parameter, not in the text.
            Assert.Contains("FROM OPENJSON([AuthorsJson])", where);
            Assert.Contains("WHERE 0<1   AND  [Author].[UserId] = @AuthorId AND [Author].[AuthorName] Like N'%' + @AuthorName + N'%' AND [Author].[AuthorPseudonym] Like N'%' + @AuthorPseudonym + N'%'", where);
            Assert.Contains(" AND ( [Name] LIKE N'%' + @Keyword0 + N'%' OR [Uri] LIKE N'%' + @Keyword0 + N'%')", where);
            Assert.Contains(" AND [StorylineType]=@StorylineType ", where);
            Assert.EndsWith(" AND ([WorkflowState] IN (@WorkflowState0,@WorkflowState1)) ", where);
            Assert.Equal((author, "Lan", "L.", "2", "Đã xuất bản", "Đang soạn thảo", "bóng"), ((Guid)parameters["@AuthorId"], (string)parameters["@AuthorName"],
                (string)parameters["@AuthorPseudonym"], (string)parameters["@StorylineType"], (string)parameters["@WorkflowState0"], (string)parameters["@WorkflowState1"], (string)parameters["@Keyword0"]));

            parameters.Clear();
            // Each keyword gets its own numbered parameter and the pairs are joined by OR; a null
            // keyword is passed as an empty string.
            Assert.Equal(" [Name] LIKE N'%' + @Keyword0 + N'%' OR [Uri] LIKE N'%' + @Keyword0 + N'%' OR [Name] LIKE N'%' + @Keyword1 + N'%' OR [Uri] LIKE N'%' + @Keyword1 + N'%'",
                new SqlText().Search(new[] { "a", null }, parameters));
            Assert.Equal(new[] { "a", "" }, parameters.Values.Cast<string>());
        }

        [Fact]
        public async Task ExcelExportWritesARowPerAuthorFromRowThree()
        {
            // Article 1 gets a second author and Article 3 none; Article 2's stored page views and
            // date are cleared in the database below to show how the export prints nulls.
            var first = _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 5));
            first.Authors.Add(new ArticleAuthorModel { AuthorName = "Minh", AuthorPseudonym = "M." });
            first.SeoUri = "";
            _host.AddArticle(TestHost.Culture, "Đang soạn thảo", new DateTime(2026, 12, 6));
            _host.AddArticle(TestHost.Culture, "Đang soạn thảo", new DateTime(2026, 12, 7)).Authors.Clear();
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 8));
            await Service.SaveAsync(TestHost.App, December);
            using (var scope = _host.Scope())
            {
                var db = scope.ServiceProvider.GetRequiredService<NewsMngExtendDbContext>();
                var stored = await db.ETLArticleStatisticByPublishStartDates.SingleAsync(x => x.Name == "Article 2");
                (stored.PageViews, stored.PublishStartDate) = (null, null);
                await db.SaveChangesAsync();
            }

            // Another export's working copy, in use while this one runs.
            var other = Path.Combine(_host.WebRoot, "ExcelTemplate", "Virtual_ExportETLArticleStatisticByPublishStartDate.xlsx");
            File.WriteAllText(other, "in use");
            using var workbook = new XLWorkbook(await _host.Get<IETLArticleReportByWorkflowStateService>()
                .ExportETLArticleStatisticByPublishStartDate(TestHost.App, new ETLArticleStatisticByPublishStartDateQueryModel()));

            var sheet = workbook.Worksheet(1);
            // Reads the first eleven columns of a row as displayed text.
            string[] Row(int row) => Enumerable.Range(1, 11).Select(column => sheet.Cell(row, column).GetFormattedString()).ToArray();
            // Rows start at 3; column 1 numbers articles, not sheet rows, so Article 2 is number 2
            // on row 5, after Article 1's second-author row.
            Assert.Equal(new[] { "1", "Article 1", "", "Thể thao", "Sự kiện", "Lan", "L.", "05/12/2026", "Đã xuất bản", "", "7" }, Row(3));
            // Each further author gets a row of its own, with only the author name and pseudonym
            // filled.
            Assert.Equal(new[] { "", "", "", "", "", "Minh", "M.", "", "", "", "" }, Row(4));
            // Null page views print as 0, and a null publish date as an empty cell.
            Assert.Equal(new[] { "2", "Article 2", "", "Văn hóa", "Sự kiện", "Lan", "L.", "", "Đang soạn thảo", "", "0" }, Row(5));
            // An article without authors leaves both author columns empty.
            Assert.Equal(new[] { "3", "Article 3", "", "Văn hóa", "Sự kiện", "", "", "07/12/2026", "Đang soạn thảo", "", "7" }, Row(6));
            Assert.Equal(new[] { "4", "Article 4", "", "Thể thao", "Sự kiện", "Lan", "L.", "08/12/2026", "Đã xuất bản", "", "7" }, Row(7));
            // The date is written as dd/MM/yyyy text, not as a date value.
            Assert.Equal(XLDataType.Text, sheet.Cell("H3").DataType);
            // Only the pre-existing working copy remains, so the export removed its own and left
            // that one in place.
            Assert.Equal(new[] { other }, Directory.GetFiles(Path.Combine(_host.WebRoot, "ExcelTemplate"), "Virtual_*"));
        }

        [Fact]
        public async Task PageViewsOfNoLinkAnswerEmptyWithoutTheDatabase()
        {
            var pageViews = _host.Get<IArticleExtendRepository>();

            // A null link gives a null Uri and an empty link a page view of 0; null or empty lists
            // give empty results.
            Assert.Null((await pageViews.GetArticlePageViewUrl(TestHost.App, (string)null)).Uri);
            Assert.Equal(0, (await pageViews.GetArticlePageViewUrl(TestHost.App, "")).PageView);
            Assert.Empty(await pageViews.GetArticlePageViewUrl(TestHost.App, (List<string>)null));
            Assert.Empty(await pageViews.GetArticlePageViewUrl(TestHost.App, new List<string>()));
            Assert.Empty(await pageViews.GetArticlePageView(TestHost.App, new List<ArticleBaseModel>()));
        }

        public void Dispose() => _host.Dispose();
    }
}
