/*
 * Computes per-month counts of articles by workflow state and hands them to the repository to
 * store. SaveAsync expands Month 0 into the twelve months of the year. GenerateStatistic builds
 * one row per month from the articles that GetAllArticle lists for that month's date range. The
 * whole list is saved in one repository call. JobSaveAsync queues SaveAsync through Hangfire for
 * the month of a given date, with no category or type filter.
 */
using GALREVAN.Framework.Hangfire;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic
{
    public class ETLArticleStatisticService : IETLArticleStatisticService
    {
        /// <summary>
        /// The three return states whose articles are summed into the single BiTraLai count,
        /// matched by exact string equality against WorkflowState.
        /// </summary>
        internal static readonly List<string> BiTraLaiStates = new List<string>
        {
            "Bị TPP TKTS trả lại cho PV,CTV",
            "Bị TPP TKTS trả lại cho TPPV",
            "Bị PTBT,TBT trả lại"
        };

        private readonly IETLArticleStatisticRepository _etlArticleStatisticRepository;
        private readonly IArticleService _articleService;
        private readonly ICategoryService _categoryService;

        public ETLArticleStatisticService(IETLArticleStatisticRepository etlArticleStatisticRepository, IArticleService articleService, ICategoryService categoryService)
        {
            _etlArticleStatisticRepository = etlArticleStatisticRepository;
            _articleService = articleService;
            _categoryService = categoryService;
        }

        public async Task<ETLArticleStatisticcs> GetAsync(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel)
        {
            return await _etlArticleStatisticRepository.GetAsync(applicationId, queryModel);
        }

        public async Task<List<ETLArticleStatisticcs>> SaveAsync(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel)
        {
            var listArticleStatisticcs = new List<ETLArticleStatisticcs>();
            // Month 0 computes all twelve months, and nothing is saved until every month has been
            // generated, so an exception in any month stores none of them.
            if (queryModel.Month == 0)
            {
                for (int month = 1; month <= 12; month++)
                {
                    var monthModel = new ETLArticleStatisticcsQueryModel
                    {
                        CaTegoryId = queryModel.CaTegoryId,
                        Type = queryModel.Type,
                        Month = month,
                        Year = queryModel.Year
                    };
                    var result = await GenerateStatistic(applicationId, monthModel);
                    listArticleStatisticcs.Add(result);
                }
            }
            else
            {
                var response = await GenerateStatistic(applicationId, queryModel);
                listArticleStatisticcs.Add(response);
            }

            return await _etlArticleStatisticRepository.SaveAsync(applicationId, listArticleStatisticcs);
        }

        private async Task<ETLArticleStatisticcs> GenerateStatistic(Guid applicationId, ETLArticleStatisticcsQueryModel model)
        {
            DateTime fromDate, toDate;

            ArticleQueryModel queryModel;

            // A Month outside 1..12 or a Year outside 1..9999 makes the DateTime constructor
            // throw. For Month 2, fromDate is the first of February and toDate is the first of
            // March minus one day, which is the last day of February whether it has 28 or 29 days.
            fromDate = new DateTime(model.Year, model.Month, 1);
            toDate = new DateTime(model.Year, model.Month, 1).AddMonths(1).AddDays(-1);
            // With no category, Guid.Empty is looked up; when no category comes back, the row's
            // name falls back to "All-category".
            var category = await _categoryService.FindAsync(applicationId, model.CaTegoryId ?? Guid.Empty);

            queryModel = new ArticleQueryModel()
            {
                Type = model.Type,
                MainCategoryId = model.CaTegoryId,
            };

            // Each count below is an exact match on one state string, so articles in states not
            // listed here are fetched but counted nowhere, and the counts need not add up to the
            // list's size.
            var listAllArticle = await GetAllArticle(applicationId, queryModel, fromDate, toDate);
            var daXuatBanCount = listAllArticle.Where(x => x.WorkflowState == "Đã xuất bản").Count();
            var biTraLai = listAllArticle.Where(x => BiTraLaiStates.Contains(x.WorkflowState)).Count();
            var dangSoanThao = listAllArticle.Where(x => x.WorkflowState == "Đang soạn thảo").Count();
            var choTPPPVduyet = listAllArticle.Where(x => x.WorkflowState == "Chờ TPP PV duyệt").Count();
            var choTPPTKTSphanCongBienTap = listAllArticle.Where(x => x.WorkflowState == "Chờ TPP TKTS phân công biên tập").Count();
            var choBTVbienTap = listAllArticle.Where(x => x.WorkflowState == "Chờ BTV biên tập").Count();
            var choTPPTKTSduyet = listAllArticle.Where(x => x.WorkflowState == "Chờ TPP TKTS duyệt").Count();
            var choTBTduyet = listAllArticle.Where(x => x.WorkflowState == "Chờ TBT duyệt").Count();
            var choPTBTduyet = listAllArticle.Where(x => x.WorkflowState == "Chờ PTBT duyệt").Count();
            // This count reads WorkflowStatus rather than WorkflowState, so the same article can
            // also appear in one of the state counts above.
            var biGo = listAllArticle.Where(x => x.WorkflowStatus == "Bị gỡ xuất bản").Count();

            return new ETLArticleStatisticcs()
            {
                ApplicationId = applicationId,
                Month = model.Month,
                Year = model.Year,
                ArticleType = model.Type,
                CategoryId = model?.CaTegoryId ?? Guid.Empty,
                CategoryName = category?.Name ?? "All-category",
                DaxuatBan = daXuatBanCount,
                BiTraLai = biTraLai,
                DangSoanThao = dangSoanThao,
                ChoTPPPVduyet = choTPPPVduyet,
                ChoTPPTKTSphanCongBienTap = choTPPTKTSphanCongBienTap,
                ChoBTVbienTap = choBTVbienTap,
                ChoTPPTKTSduyet = choTPPTKTSduyet,
                ChoTBTduyet = choTBTduyet,
                ChoPTBTduyet = choPTBTduyet,
                BiGoXuatBan = biGo,
            };
        }

        /// <summary>
        /// Lists the articles published from fromDate to toDate.
        /// </summary>
        private async Task<List<ArticleResponseModel>> GetAllArticle(Guid applicationId, ArticleQueryModel queryModel, DateTime fromDate, DateTime toDate)
        {
            // These assignments change the ArticleQueryModel passed in; GenerateStatistic builds a
            // new one on each call, so no month's dates carry over to another.
            queryModel.PublishDateFrom = fromDate;
            queryModel.PublishDateTo = toDate;
            queryModel.CurrentPage = 1;
            List<ArticleResponseModel> result = new List<ArticleResponseModel>();
            var data = await _articleService.ListAllAsync(applicationId, queryModel);
            result.AddRange(data);
            return result;
        }

        [GALREVAN.Framework.Hangfire.DisableMultipleQueuedItemsFilter]
        public void JobSaveAsync(Guid applicationId, DateTime date)
        {
            // Hangfire serializes the arguments and runs SaveAsync later. With only Month and Year
            // set, the job always covers all categories and types, and because date.Month is 1..12
            // it never takes the twelve-month path.
            Hangfire.BackgroundJob.Enqueue(() => SaveAsync(applicationId, new ETLArticleStatisticcsQueryModel { Month = date.Month, Year = date.Year }));
        }
    }
}
