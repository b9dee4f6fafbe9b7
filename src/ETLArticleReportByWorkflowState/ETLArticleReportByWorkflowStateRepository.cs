/*
 * Builds per-category counts of articles by workflow state from the host's article list and stores
 * them in the extend database. Each new save replaces any earlier rows for the same application
 * and date range. SaveAsync lists every article of the range, with an optional category and type,
 * through IArticleService. It groups them by main category and counts each state per group, then
 * deletes the rows that StoredRows matches and adds the new ones. GetAsync reads through the same
 * StoredRows match, so it returns what the last SaveAsync with identical From and To values
 * stored.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState
{
    using ETLArticleReportByWorkflowState = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState;

    /// <summary>
    /// Counts the articles of a publish-date range by main category and workflow state, and keeps
    /// one stored set of rows per application and range.
    /// </summary>
    public class ETLArticleReportByWorkflowStateRepository : IETLArticleReportByWorkflowStateRepository
    {
        private readonly NewsMngExtendDbContext _dbContext;
        private readonly IArticleService _articleService;

        public ETLArticleReportByWorkflowStateRepository(NewsMngExtendDbContext dbContext, IArticleService articleService)
        {
            _dbContext = dbContext;
            _articleService = articleService;
        }

        public async Task<List<ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model)
        {
            // The rows are only read and handed out, so the context does not track them.
            return await StoredRows(applicationId, model).AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// The counts follow ETLArticleStatisticService.GenerateStatistic: its three return states
        /// are summed into BiTraLai, and withdrawal is read from WorkflowStatus.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model)
        {
            // No PageSize is set, so the query carries no paging for the counts to miss.
            var articles = await _articleService.ListAllAsync(applicationId, new ArticleQueryModel
            {
                PublishDateFrom = model.PublishStartDateFrom,
                PublishDateTo = model.PublishStartDateTo,
                MainCategoryId = model.CategoryId,
                Type = model.Type,
            });
            // Articles with no main category form one group under Guid.Empty. An empty article
            // list yields no rows, yet the stored rows for the range are still deleted below, so
            // the range then holds nothing.
            var reports = articles.GroupBy(x => x.MainCategoryId ?? Guid.Empty).Select(category =>
            {
                int Count(string state) => category.Count(x => x.WorkflowState == state);
                return new ETLArticleReportByWorkflowState
                {
                    ApplicationId = applicationId,
                    PublishStartDateFrom = model.PublishStartDateFrom,
                    PublishStartDateTo = model.PublishStartDateTo,
                    CategoryId = category.Key,
                    CategoryName = category.First().MainCategoryName ?? string.Empty,
                    TotalAmount = category.Count(),
                    DaXuatBan = Count("Đã xuất bản"),
                    DangSoanThao = Count("Đang soạn thảo"),
                    ChoBTVbienTap = Count("Chờ BTV biên tập"),
                    ChoTPPTKTSduyet = Count("Chờ TPP TKTS duyệt"),
                    BiGoXuatBan = category.Count(x => x.WorkflowStatus == "Bị gỡ xuất bản"),
                    BiTraLai = category.Count(x => ETLArticleStatisticService.BiTraLaiStates.Contains(x.WorkflowState)),
                    ChoTBTduyet = Count("Chờ TBT duyệt"),
                    ChoPTBTduyet = Count("Chờ PTBT duyệt"),
                    ChoTPPPVduyet = Count("Chờ TPP PV duyệt"),
                    ChoTPPTKTSphanCongBienTap = Count("Chờ TPP TKTS phân công biên tập"),
                };
            }).ToList();

            // Removal and insertion go through one SaveChangesAsync. Rows of the same application
            // with other From or To values are left as they are.
            _dbContext.ETLArticleReportByWorkflowStates.RemoveRange(StoredRows(applicationId, model));
            _dbContext.ETLArticleReportByWorkflowStates.AddRange(reports);
            await _dbContext.SaveChangesAsync();
            return reports;
        }

        private IQueryable<ETLArticleReportByWorkflowState> StoredRows(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model)
        {
            // Both dates must match exactly, time of day included, so a range passed in with a
            // different time finds no rows.
            return _dbContext.ETLArticleReportByWorkflowStates.Where(x => x.ApplicationId == applicationId
                && x.PublishStartDateFrom == model.PublishStartDateFrom && x.PublishStartDateTo == model.PublishStartDateTo);
        }
    }
}
