/*
 * Rebuilds and serves a per-application table of article statistics keyed by publish start date.
 * SaveAsync collects the articles in a date range page by page through the article repository and
 * maps each one to a row, taking missing page views from the extend repository. It then deletes
 * the old rows and inserts the new ones in a single save. GetAllAsync reads the table back with
 * raw SQL paging. For that read, BuildQueryExpression, BuildSearchExpression and
 * BuildContainsQueryString build the WHERE text and fill a shared parameter dictionary, and the
 * two must always travel together.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Helpers;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;
using GALREVAN.NewsMng.ExtendEntities;
using System.Collections.Generic;
using System.Data.Common;
using static GALREVAN.Framework.Constants.Constants;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate
{
    using ETLArticleStatisticByPublishStartDate = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticByPublishStartDate;

    public class ETLArticleStatisticByPublishStartDateRepository : IETLArticleStatisticByPublishStartDateRepository
    {
        /// <summary>
        /// Both the rebuild and the paged read use this one context; GetAllAsync takes its
        /// underlying connection instead of opening another.
        /// </summary>
        private readonly NewsMngExtendDbContext _dbContext;
        private readonly IArticleRepository _articleRepository;
        private readonly IArticleExtendRepository _articleExtendRepository;

        public ETLArticleStatisticByPublishStartDateRepository(NewsMngExtendDbContext dbContext,IArticleRepository articleRepository, IArticleExtendRepository articleExtendRepository)
        {
            _dbContext = dbContext;
            _articleRepository = articleRepository;
            _articleExtendRepository = articleExtendRepository;
        }

        /// <summary>
        /// A missing PageSize becomes 20 and a missing CurrentPage becomes 1, so the later .Value
        /// reads cannot fail. The table name is the DbSet property name and all columns are
        /// selected.
        /// </summary>
        public virtual async Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            DbConnection conn = _dbContext.Database.GetDbConnection();
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            Dictionary<string, object> conditionParameters = new Dictionary<string, object>();

            string sqlCondition = await BuildQueryExpression(applicationId, queryModel, conditionParameters);

            string orderBy = BuildSortExpression(queryModel);
            return await conn.GetPagedAsync<ETLArticleStatisticByPublishStartDate>(nameof(_dbContext.ETLArticleStatisticByPublishStartDates),
                            "*"
                            , sqlCondition, conditionParameters, queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
        }

        public virtual async Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            var tasksEnumerable = await SelectDataTaskStatistics(applicationId, model);

            List<Guid> articleIds = tasksEnumerable.Select(x => x.Id).ToList();

            // Old rows match by application and inclusive date range, or by any id in the new
            // batch. A stored row with a reused article id is therefore removed even if it sits
            // outside the range or belongs to another application, and the new rows never repeat a
            // stored id.
            var oldtaskresult = _dbContext.ETLArticleStatisticByPublishStartDates.Where(x => (x.ApplicationId == applicationId &&
                x.PublishStartDate >= model.PublishStartDateFrom && x.PublishStartDate <= model.PublishStartDateTo) || articleIds.Contains(x.Id));
            _dbContext.ETLArticleStatisticByPublishStartDates.RemoveRange(oldtaskresult);

            foreach (var item in tasksEnumerable)
            {
                // Each new row is stamped with the internal system user and bound to the
                // requesting application.
                item.CreateTracking(Constants.UserConstants.InternalSystemUserId);
                item.ApplicationId = applicationId;
            }
            _dbContext.ETLArticleStatisticByPublishStartDates.AddRange(tasksEnumerable);

            // Both the removals and the inserts are sent by this one SaveChangesAsync; nothing is
            // written before it.
            await _dbContext.SaveChangesAsync();

        }

        /// <summary>
        /// The first call, with PageSize 9999, reports TotalPages, and pages 2 to TotalPages are
        /// then fetched one at a time with the same date filters. For example, if TotalPages is 3,
        /// two more calls follow. Each article becomes one unsaved row.
        /// </summary>
        protected virtual async Task<IEnumerable<ETLArticleStatisticByPublishStartDate>> SelectDataTaskStatistics(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            List<ArticleBaseModel> listArticles = new List<ArticleBaseModel>();

            //select article dựa vào start_publish_date;
            Pagination<ArticleBaseModel> articles = await _articleRepository.GetAllAsync(applicationId, new ArticleQueryModel { PageSize = 9999, PublishDateFrom = model.PublishStartDateFrom
                                                                                                                                , PublishDateTo = model.PublishStartDateTo });
            listArticles.AddRange(articles.Content.ToList());

            if (articles.TotalPages >= 2)
            {
                for (int i = 2; i <= articles.TotalPages; i++)
                {
                    Pagination<ArticleBaseModel> articlesPagination = await _articleRepository.GetAllAsync(applicationId, new ArticleQueryModel { PageSize = 9999,CurrentPage = i
                                                                                                                                                , PublishDateFrom = model.PublishStartDateFrom , PublishDateTo = model.PublishStartDateTo });
                    listArticles.AddRange(articlesPagination.Content);
                }
            }
            var articleuris = listArticles.Select(x => x.SeoUri.ToString()).ToList();

            List<ETLArticleStatisticByPublishStartDate> result = new List<ETLArticleStatisticByPublishStartDate>();

            foreach (ArticleBaseModel article in listArticles)
            {
                // A missing main category becomes Guid.Empty and a missing storyline type becomes
                // an empty string. PublishStartDate is read with .Value, so each article must have
                // one. A null or zero PageViews triggers a lookup by SeoUri, awaited once per such
                // article.
                result.Add(new ETLArticleStatisticByPublishStartDate()
                {
                    Id = article.Id,
                    Name = NewsHelper.StripHtml(article.Title),
                    Uri = article.SeoUri,
                    MainCategoryId = article.MainCategoryId.HasValue ? article.MainCategoryId.Value : Guid.Empty,
                    MainCategoryName = article.MainCategoryName,
                    StorylineType = article.StorylineType.HasValue ? article.StorylineType.Value.ToString() : string.Empty,
                    StorylineName = article.StorylineTypeName,
                    Authors = article.Authors,
                    PageViews = article.PageViews == null || article.PageViews == 0 ? (await _articleExtendRepository.GetArticlePageViewUrl(applicationId,article.SeoUri)).PageView : article.PageViews,
                    PublishStartDate = article.PublishStartDate.Value,
                    WorkflowState = article.WorkflowState,
                });
            }
            return result;
        }
        /// <summary>
        /// Sorts by ascending Name when no sort is given; otherwise the caller's text goes through
        /// QueryUtils.FormatSortInput.
        /// </summary>
        private string BuildSortExpression(ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            return string.IsNullOrWhiteSpace(queryModel.Sort) ? "+Name" : QueryUtils.FormatSortInput(queryModel.Sort);
        }
        /// <summary>
        /// The text starts from the always-true 0&lt;1, so each filter can be appended as an AND
        /// clause. Null or empty filters are skipped. TryAdd keeps any value already stored under a
        /// parameter name.
        /// </summary>
        protected virtual async Task<string> BuildQueryExpression(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel, Dictionary<string, object> conditionParameters)
        {
            var sqlCondition = "0<1";

            if (queryModel.AuthorId != null || !string.IsNullOrEmpty(queryModel.AuthorPseudonym)
                    || !string.IsNullOrEmpty(queryModel.AuthorName))
            {
                var authorSqlCondition = string.Empty;
                var authorSqlCriteria = string.Empty;
                // All author filters sit inside one EXISTS over the AuthorsJson array, so every
                // given criterion must hold for the same author entry. The AuthorSqlCondition
                // marker is replaced below. For example, with AuthorId and AuthorName set it reads
                // WHERE 0<1 AND [Author].[UserId] = @AuthorId AND [Author].[AuthorName] Like N'%'
                // + @AuthorName + N'%'.
                authorSqlCondition += $@"  EXISTS (
             SELECT 1
            FROM OPENJSON([AuthorsJson])WITH (
            [UserId] uniqueidentifier '$.UserId',
            [AuthorName] nvarchar(400) '$.AuthorName',
            [AuthorPseudonym] nvarchar(400) '$.AuthorPseudonym'
            ) AS [Author]
            WHERE 0<1  AuthorSqlCondition
){Environment.NewLine}";
                if (queryModel.AuthorId != null)
                {
                    authorSqlCriteria += $" AND  [{"Author"}].[UserId] = @{nameof(queryModel.AuthorId)}";
                    conditionParameters.TryAdd($"@{nameof(queryModel.AuthorId)}", queryModel.AuthorId.Value);
                }
                if (!string.IsNullOrEmpty(queryModel.AuthorName))
                {
                    // Wrapping with % happens in SQL, so the value stays a bound parameter and
                    // matches as a substring.
                    authorSqlCriteria += $" AND [{"Author"}].[AuthorName] Like N'%' + @{nameof(queryModel.AuthorName)} + N'%'";
                    conditionParameters.TryAdd($"@{nameof(queryModel.AuthorName)}", queryModel.AuthorName);
                }
                if (!string.IsNullOrEmpty(queryModel.AuthorPseudonym))
                {
                    authorSqlCriteria += $" AND [{"Author"}].[AuthorPseudonym] Like N'%' + @{nameof(queryModel.AuthorPseudonym)} + N'%'";
                    conditionParameters.TryAdd($"@{nameof(queryModel.AuthorPseudonym)}", queryModel.AuthorPseudonym);
                }
                authorSqlCondition = authorSqlCondition.Replace("AuthorSqlCondition", authorSqlCriteria);
                sqlCondition += @"AND (" + authorSqlCondition + ")";
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var searchCondition = BuildSearchExpression(queryModel.ListTextSearch, conditionParameters);
                sqlCondition += $" AND ({searchCondition})";
            }
            if (!string.IsNullOrEmpty(queryModel.StorylineType))
            {
                sqlCondition += " AND [StorylineType]=@StorylineType ";
                conditionParameters.TryAdd("@StorylineType", queryModel.StorylineType);
            }
            if (queryModel.MainCategoryId.HasValue)
            {
                sqlCondition += " AND [MainCategoryId]=@MainCategoryId ";
                conditionParameters.TryAdd("@MainCategoryId", queryModel.MainCategoryId);
            }
            if (queryModel.PublishStartDateFrom.HasValue)
            {
                sqlCondition += " AND [PublishStartDate] >= @PublishStartDateFrom ";
                conditionParameters.TryAdd("@PublishStartDateFrom", queryModel.PublishStartDateFrom.Value);
            }
            if (queryModel.PublishStartDateTo.HasValue)
            {
                sqlCondition += " AND [PublishStartDate] <= @PublishStartDateTo ";
                conditionParameters.TryAdd("@PublishStartDateTo", queryModel.PublishStartDateTo.Value);
            }
            if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
            {
                var value1 = string.Empty;
                // Each state gets its own numbered parameter. For two states, value1 is
                // ,@WorkflowState0,@WorkflowState1, and Substring drops the leading comma to give
                // IN (@WorkflowState0,@WorkflowState1).
                for (int i = 0; i < queryModel.WorkflowStates.Count; i++)
                {
                    value1 += $",@WorkflowState{i}";
                    conditionParameters.TryAdd($"@WorkflowState{i}", queryModel.WorkflowStates[i]);
                }
                sqlCondition += $" AND ([" + "WorkflowState" + "] IN (" + value1.Substring(1, value1.Length - 1) + ")) ";
            }
            return sqlCondition;
        }
        protected virtual string BuildSearchExpression(IEnumerable<string> keywords, Dictionary<string, object> conditionParameters)
        {
            var sqlCondition = string.Empty;
            // Câu lệnh truy vấn với các lựa chọn
            string[] columnNames = new string[]
            {
                "Name", "Uri"
            };

            for (int i = 0; i < keywords.Count(); i++)
            {
                var keyword = keywords.ElementAt(i) ?? "";
                conditionParameters.TryAdd($"@Keyword{i}", keyword);
                sqlCondition += " OR" + BuildContainsQueryString(columnNames, $"@Keyword{i}", true);
            }
            sqlCondition = sqlCondition[3..];

            return sqlCondition;
        }

        protected virtual string BuildContainsQueryString(IEnumerable<string> columnNames, string paramName, bool isRemoveFirstKeyword)
        {
            var sqlCondition = string.Empty;
            foreach (var columnName in columnNames)
            {
                sqlCondition += $" OR [{columnName}] LIKE N'%' + {paramName} + N'%'";
            }
            if (isRemoveFirstKeyword)
            {
                sqlCondition = sqlCondition[3..];
            }
            return sqlCondition;
        }
    }
}
