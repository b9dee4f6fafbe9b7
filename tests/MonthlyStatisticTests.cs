/*
 * Tests the monthly statistic service against seven articles. SaveAsync counts one month's
 * articles by workflow state and stores a row per application, month and filter, replacing the row
 * it saved before. GetAsync reads only those stored rows back, and JobSaveAsync queues a Hangfire
 * call to SaveAsync. Each access to Service resolves the service in a fresh scope through
 * TestHost, and StoredRows counts every stored row in a scope of its own.
 */
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic;
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs;
using GALREVAN.NewsMng.ExtendDb;
using Hangfire;
using Hangfire.InMemory;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.NewsMng.ExtendBusiness.Tests
{
    public class MonthlyStatisticTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();

        /// <summary>
        /// The November 30 article falls outside December, and the one at 22:00 on December 31
        /// tests that the month's last evening still counts.
        /// </summary>
        public MonthlyStatisticTests()
        {
            _host.Business.Categories.Add(new CategoryModel { Id = TestHost.Sport, Name = "Thể thao" });
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 1));
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", new DateTime(2026, 12, 31, 22, 0, 0), "Bị gỡ xuất bản");
            _host.AddArticle(TestHost.Sport, "Bị TPP TKTS trả lại cho TPPV", new DateTime(2026, 12, 2));
            _host.AddArticle(TestHost.Sport, "Bị PTBT,TBT trả lại", new DateTime(2026, 12, 3));
            _host.AddArticle(TestHost.Sport, "Chờ TPP PV duyệt", new DateTime(2026, 12, 4));
            _host.AddArticle(TestHost.Sport, "Đang soạn thảo", new DateTime(2026, 11, 30));
            _host.AddArticle(TestHost.Culture, "Đã xuất bản", new DateTime(2026, 12, 5), type: "video");
        }

        private IETLArticleStatisticService Service => _host.Get<IETLArticleStatisticService>();

        private int StoredRows()
        {
            using var scope = _host.Scope();
            return scope.ServiceProvider.GetRequiredService<NewsMngExtendDbContext>().ETLArticleStatisticcs.Count();
        }

        [Fact]
        public async Task SaveCountsTheMonthByStateAndReplacesItsRow()
        {
            var sportQuery = new ETLArticleStatisticcsQueryModel { Month = 12, Year = 2026, CaTegoryId = TestHost.Sport, Type = "news" };
            var sport = Assert.Single(await Service.SaveAsync(TestHost.App, sportQuery));

            // Worked counts for December Sport news: published 2, because the withdrawn article
            // keeps state Đã xuất bản and its 22:00 time stays inside the month; withdrawn 1, by
            // its status; returned 2, from two different return states; waiting for TPP PV 1;
            // drafting 0, because that article is dated November 30.
            Assert.Equal(("Thể thao", 2, 1, 2, 1, 0), (sport.CategoryName, sport.DaxuatBan, sport.BiGoXuatBan, sport.BiTraLai, sport.ChoTPPPVduyet, sport.DangSoanThao));

            var all = Assert.Single(await Service.SaveAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 12, Year = 2026 }));
            // With no category and no type the count covers every type: 2 Sport news plus the
            // Culture video gives 3.
            Assert.Equal(("All-category", 3), (all.CategoryName, all.DaxuatBan));
            // Saving the Sport query again replaces its row, so the table holds 2 rows, not 3.
            await Service.SaveAsync(TestHost.App, sportQuery);
            Assert.Equal(2, StoredRows());

            // Another application's month is a row of its own.
            await Service.SaveAsync(Guid.NewGuid(), sportQuery);
            Assert.Equal(3, StoredRows());
            Assert.Equal(2, (await Service.GetAsync(TestHost.App, sportQuery)).DaxuatBan);
        }

        [Fact]
        public async Task MonthZeroSavesEveryMonthOfTheYear()
        {
            var months = await Service.SaveAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 0, Year = 2026 });

            // Month 0 yields twelve results in month order: index 10 is November, with the one
            // drafting article, and index 11 is December.
            Assert.Equal(Enumerable.Range(1, 12), months.Select(x => x.Month));
            Assert.Equal(1, months[10].DangSoanThao);
            Assert.Equal(3, months[11].DaxuatBan);
            Assert.Equal(12, StoredRows());
        }

        [Fact]
        public async Task GetReadsTheStoredMonthNarrowedByTypeAndCategory()
        {
            await Service.SaveAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 12, Year = 2026, CaTegoryId = TestHost.Culture, Type = "video" });

            var stored = await Service.GetAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 12, Year = 2026, CaTegoryId = TestHost.Culture, Type = "video" });
            Assert.Equal((TestHost.Culture, 1), (stored.CategoryId, stored.DaxuatBan));
            // GetAsync gives null for any combination not saved before, even where articles match,
            // as with Sport here, because it reads stored rows only.
            Assert.Null(await Service.GetAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 12, Year = 2026, Type = "news" }));
            Assert.Null(await Service.GetAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 12, Year = 2026, CaTegoryId = TestHost.Sport }));
            Assert.Null(await Service.GetAsync(TestHost.App, new ETLArticleStatisticcsQueryModel { Month = 11, Year = 2026 }));
        }

        [Fact]
        public void JobQueuesASaveOfTheDatesMonth()
        {
            // JobStorage.Current is static; the assembly attribute in TestHost makes tests run one
            // at a time.
            JobStorage.Current = new InMemoryStorage();

            Service.JobSaveAsync(TestHost.App, new DateTime(2026, 12, 18, 14, 30, 0));

            var job = Assert.Single(JobStorage.Current.GetMonitoringApi().EnqueuedJobs("default", 0, 10)).Value.Job;
            // The job carries the application first and a query for the date's month and year
            // second; the day and time are dropped.
            Assert.Equal((nameof(IETLArticleStatisticService.SaveAsync), TestHost.App), (job.Method.Name, job.Args[0]));
            var query = (ETLArticleStatisticcsQueryModel)job.Args[1];
            Assert.Equal((12, 2026), (query.Month, query.Year));
        }

        public void Dispose() => _host.Dispose();
    }
}
