/*
 * Tests the workflow-state report service on one day's articles. SaveAsync counts them per
 * category and state and replaces what was stored for the range, GetAsync reads the stored rows,
 * and JobSaveAsync queues a save for a whole day. The Excel and Word exports lay the counts out as
 * columns, either for the selected states in a fixed order or in the fixed eight-column layout.
 * Row and Table read exported files back as displayed text.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using Hangfire;
using Hangfire.InMemory;
using Xunit;

namespace GALREVAN.NewsMng.ExtendBusiness.Tests
{
    public class WorkflowStateReportTests : IDisposable
    {
        private static readonly DateTime Day = new DateTime(2026, 12, 10);
        /// <summary>
        /// Headers of columns 4 to 11 when no state is selected.
        /// </summary>
        private static readonly string[] FixedLayout =
        {
            "Đã xuất bản", "Bị gỡ xuất bản", "Bị Trả lại", "Chờ PTBT, TBT duyệt", "Chờ TPP TKTS duyệt", "Chờ BTV biên tập", "Chờ phân công biên tập", "Đang soạn thảo"
        };
        private readonly TestHost _host = new TestHost();

        public WorkflowStateReportTests()
        {
            // Sport: 6 articles, one of them withdrawn; Culture: 5; one Sport article outside the day.
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", Day);
            // At 23:00 and withdrawn by its status: it counts as both published and withdrawn, and
            // the one-day bound still includes it.
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", Day.AddHours(23), "Bị gỡ xuất bản");
            _host.AddArticle(TestHost.Sport, "Bị TPP TKTS trả lại cho PV,CTV", Day);
            _host.AddArticle(TestHost.Sport, "Bị PTBT,TBT trả lại", Day);
            _host.AddArticle(TestHost.Sport, "Chờ TBT duyệt", Day);
            _host.AddArticle(TestHost.Sport, "Chờ PTBT duyệt", Day);
            foreach (var state in new[] { "Đang soạn thảo", "Chờ TPP PV duyệt", "Chờ TPP TKTS phân công biên tập", "Chờ BTV biên tập", "Chờ TPP TKTS duyệt" })
            {
                _host.AddArticle(TestHost.Culture, state, Day);
            }
            // The day before, outside every query.
            _host.AddArticle(TestHost.Sport, "Đã xuất bản", Day.AddDays(-1));
        }

        private IETLArticleReportByWorkflowStateService Service => _host.Get<IETLArticleReportByWorkflowStateService>();

        /// <summary>
        /// From and To are the same date, so the query covers that single day.
        /// </summary>
        private static ETLArticleReportByWorkflowStateQueryModel Query(params string[] states) => new ETLArticleReportByWorkflowStateQueryModel
        {
            PublishStartDateFrom = Day,
            PublishStartDateTo = Day,
            WorkflowStates = states.ToList(),
        };

        [Fact]
        public async Task SaveCountsByCategoryAndReplacesTheRangeThenGetReadsIt()
        {
            var saved = await Service.SaveAsync(TestHost.App, Query());
            await Service.SaveAsync(TestHost.App, Query());
            var stored = await Service.GetAsync(TestHost.App, Query());

            // Saving twice still leaves two stored rows, one per category.
            Assert.Equal(2, saved.Count);
            Assert.Equal(2, stored.Count);
            var sport = stored.Single(x => x.CategoryId == TestHost.Sport);
            // Sport: 6 articles; published 2, counting the withdrawn one; withdrawn 1; returned 2,
            // from two return states; and one each waiting for TBT and for PTBT.
            Assert.Equal(("Thể thao", 6, 2, 1, 2, 1, 1), (sport.CategoryName, sport.TotalAmount, sport.DaXuatBan, sport.BiGoXuatBan, sport.BiTraLai, sport.ChoTBTduyet, sport.ChoPTBTduyet));
            var culture = stored.Single(x => x.CategoryId == TestHost.Culture);
            Assert.Equal((5, 1, 1, 1, 1, 1, 0), (culture.TotalAmount, culture.DangSoanThao, culture.ChoTPPPVduyet, culture.ChoTPPTKTSphanCongBienTap, culture.ChoBTVbienTap, culture.ChoTPPTKTSduyet, culture.DaXuatBan));

            var narrowed = Query();
            narrowed.CategoryId = TestHost.Culture;
            // Saving for Culture alone returns its single row, and the Get over the range then
            // finds only that row, so the narrowed save replaced Sport's stored row too.
            Assert.Equal(5, Assert.Single(await Service.SaveAsync(TestHost.App, narrowed)).TotalAmount);
            Assert.Single(await Service.GetAsync(TestHost.App, Query()));
        }

        [Fact]
        public void NightlyJobQueuesOneSaveForThatWholeDay()
        {
            JobStorage.Current = new InMemoryStorage();

            Service.JobSaveAsync(TestHost.App, Day.AddHours(14.5));

            var job = Assert.Single(JobStorage.Current.GetMonitoringApi().EnqueuedJobs("default", 0, 10)).Value.Job;
            Assert.Equal(nameof(IETLArticleReportByWorkflowStateService.SaveAsync), job.Method.Name);
            Assert.Equal(TestHost.App, job.Args[0]);
            var query = (ETLArticleReportByWorkflowStateQueryModel)job.Args[1];
            // The 14:30 time is dropped: From and To are both the date.
            Assert.Equal((Day, Day), (query.PublishStartDateFrom, query.PublishStartDateTo));
        }

        [Fact]
        public async Task ExcelExportShowsTheSelectedColumnsInFixedOrderOrTheFixedLayout()
        {
            // Another export's working copy, in use while these run.
            var other = Path.Combine(_host.WebRoot, "ExcelTemplate", "Virtual_ExportArticlesReport.xlsx");
            File.WriteAllText(other, "in use");
            // The three-way return column and the TPP PV pair lack a state, so they stay out.
            using (var selected = new XLWorkbook(await Service.ExportExcelArticlesReport(TestHost.App, Query("Chờ PTBT duyệt", "Đã xuất bản", "Chờ TBT duyệt",
                "Bị TPP TKTS trả lại cho PV,CTV", "Bị TPP TKTS trả lại cho TPPV", "Chờ TPP PV duyệt"))))
            {
                var sheet = selected.Worksheet(1);
                // Đã xuất bản comes first though it was selected second, and the TBT and PTBT
                // states fill one combined column.
                Assert.Equal(new[] { "STT", "Chuyên mục", "Tổng số", "Đã xuất bản", "Chờ PTBT, TBT duyệt", "" }, Row(sheet, 1, 6));
                // Sport's total is 4, from 2 published plus 2 waiting for TBT or PTBT; its
                // returned article sits outside the shown columns and is not counted, and
                // Culture's TPP PV article likewise leaves its total at 0.
                Assert.Equal(new[] { "1", "Thể thao", "4", "2", "2", "" }, Row(sheet, 2, 6));
                Assert.Equal(new[] { "2", "Văn hóa", "0", "0", "0", "" }, Row(sheet, 3, 6));
            }
            using (var all = new XLWorkbook(await Service.ExportExcelArticlesReport(TestHost.App, Query())))
            {
                var sheet = all.Worksheet(1);
                Assert.Equal(FixedLayout, Row(sheet, 1, 11).Skip(3));
                // Here the total counts articles, not columns: Sport's columns add up to 7 but its
                // total is 6, since the withdrawn article is also published. Culture's Chờ phân
                // công biên tập is 2, holding both its TPP TKTS assignment article and its TPP PV
                // article.
                Assert.Equal(new[] { "1", "Thể thao", "6", "2", "1", "2", "2", "0", "0", "0", "0" }, Row(sheet, 2, 11));
                Assert.Equal(new[] { "2", "Văn hóa", "5", "0", "0", "0", "0", "1", "1", "2", "1" }, Row(sheet, 3, 11));
            }
            // Only the pre-existing copy remains after both exports.
            Assert.Equal(new[] { other }, Directory.GetFiles(Path.Combine(_host.WebRoot, "ExcelTemplate"), "Virtual_*"));
        }

        [Fact]
        public async Task WordExportAppendsHeadersPerSelectionAndValuesUnderThem()
        {
            // An article with no category, which the Word table shows as a last row with an empty
            // category name.
            _host.AddArticle(null, "Chờ TPP TKTS phân công biên tập", Day);
            var selected = Table(await Service.ExportDocxArticlesReport(TestHost.App, Query("Chờ TPP TKTS phân công biên tập", "Đang soạn thảo", "Chờ TPP PV duyệt")));
            // Đang soạn thảo comes before Chờ phân công biên tập here, the reverse of the fixed
            // layout's order.
            Assert.Equal(new[] { "STT", "Chuyên mục", "Tổng số", "Đang soạn thảo", "Chờ phân công biên tập" }, selected[0]);
            Assert.Equal(new[] { "1", "Thể thao", "0", "0", "0" }, selected[1]);
            // Culture: 1 drafting plus 2 awaiting assignment gives 3.
            Assert.Equal(new[] { "2", "Văn hóa", "3", "1", "2" }, selected[2]);
            Assert.Equal(new[] { "3", "", "1", "0", "1" }, selected[3]);

            var all = Table(await Service.ExportDocxArticlesReport(TestHost.App, Query()));
            Assert.Equal(FixedLayout, all[0].Skip(3));
            Assert.Equal(new[] { "1", "Thể thao", "6", "2", "1", "2", "2", "0", "0", "0", "0" }, all[1]);
            Assert.Equal(new[] { "2", "Văn hóa", "5", "0", "0", "0", "0", "1", "1", "2", "1" }, all[2]);
            Assert.Equal(new[] { "3", "", "1", "0", "0", "0", "0", "0", "0", "1", "0" }, all[3]);
        }

        [Fact]
        public async Task ExportsRethrowFailuresAndLeaveNoWorkingCopy()
        {
            // The Excel template is replaced with text that is not a workbook, and the Word
            // template is removed.
            File.WriteAllText(Path.Combine(_host.WebRoot, "ExcelTemplate", "ExportArticlesReport.xlsx"), "not a workbook");
            File.Delete(Path.Combine(_host.WebRoot, "DocxTemplate", "ExportArticlesReport.docx"));

            // ThrowsAsync requires exactly Exception, so both exports wrap the failure; the Excel
            // one keeps the inner message as its own.
            var excel = await Assert.ThrowsAsync<Exception>(() => Service.ExportExcelArticlesReport(TestHost.App, Query()));
            var word = await Assert.ThrowsAsync<Exception>(() => Service.ExportDocxArticlesReport(TestHost.App, Query()));

            Assert.Equal(excel.InnerException.Message, excel.Message);
            Assert.IsType<FileNotFoundException>(word.InnerException);
            // Even after a failure no working copy is left behind.
            Assert.Empty(Directory.GetFiles(Path.Combine(_host.WebRoot, "ExcelTemplate"), "Virtual_*"));
        }

        private static IEnumerable<string> Row(IXLWorksheet sheet, int row, int columns) =>
            Enumerable.Range(1, columns).Select(column => sheet.Cell(row, column).GetFormattedString());

        /// <summary>
        /// Rows of the document's first table, each as its cells' text.
        /// </summary>
        private static List<string[]> Table(MemoryStream docx)
        {
            using var document = WordprocessingDocument.Open(docx, false);
            return document.MainDocumentPart.Document.Body.Elements<Table>().First().Elements<TableRow>()
                .Select(row => row.Elements<TableCell>().Select(cell => cell.InnerText).ToArray()).ToList();
        }

        public void Dispose() => _host.Dispose();
    }
}
