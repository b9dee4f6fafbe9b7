/*
 * Keeps the ETLArticleStatisticByPublishStartDates table of per-article statistics and reads from
 * it. SaveAsync pulls every article published in a date range from the article repository and maps
 * each one to a flat row. It then deletes the old rows for that range and inserts the new ones,
 * all in one SaveChangesAsync call. GetAllAsync pages through the table with Dapper on the
 * context's own connection. It builds a parameterised WHERE clause from the query model, with a
 * default sort on Name. All filter values go into one dictionary, keyed by parameter name.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Helpers;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;
using GALREVAN.NewsMng.ExtendEntities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate
{
    using ETLArticleStatisticByPublishStartDate = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticByPublishStartDate;

    public class ETLArticleStatisticByPublishStartDateRepository : IETLArticleStatisticByPublishStartDateRepository
    {
        private readonly NewsMngExtendDbContext _dbContext;
        private readonly IArticleRepository _articleRepository;
        private readonly IArticleExtendRepository _articleExtendRepository;

        public ETLArticleStatisticByPublishStartDateRepository(NewsMngExtendDbContext dbContext,
            IArticleRepository articleRepository,
            IArticleExtendRepository articleExtendRepository )
        {
            _dbContext = dbContext;
            _articleRepository = articleRepository;
            _articleExtendRepository = articleExtendRepository;
        }

        /// <summary>
        /// Returns one page of statistic rows. The query model is completed with its defaults, then
        /// turned into a WHERE clause and parameters, then a sort string, and all of these are
        /// handed to GetPagedAsync.
        /// </summary>
        public virtual async Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            // Dapper runs on the EF context's own connection, so it reads the same database that
            // SaveAsync writes.
            var conn = _dbContext.Database.GetDbConnection();
            // These defaults are written back into the caller's model, so a request with no paging
            // values gets page 1 of 20 rows.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            var conditionParameters = new Dictionary<string, dynamic>();
            var whereStatement = await BuildQueryExpression(applicationId, queryModel, conditionParameters);

            var sortStatement = BuildSortExpression(queryModel);

            // The table name comes from nameof on the DbSet property, so renaming that property
            // changes the table this query reads.
            return await conn.GetPagedAsync<ETLArticleStatisticByPublishStartDate>(
             tableName: nameof(_dbContext.ETLArticleStatisticByPublishStartDates),
             selectClause: "*",
             whereClause: whereStatement,
             values: conditionParameters,
             pageNumber: queryModel.CurrentPage.Value,
             pageSize: queryModel.PageSize.Value,
             sortStatement);
        }

        /// <summary>
        /// Rebuilds the statistic rows for one application and date range, so running it again for
        /// the same range replaces those rows rather than adding more.
        /// </summary>
        public virtual async Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            var datas = await SelectDataTaskStatistics(applicationId, model);

            var articleIds = datas.Select(x => x.Id).ToList();

            // The rows taken out are those of this application in the range, together with any row
            // whose Id matches an article fetched now. This keeps an article that moved into the
            // range from being inserted a second time under its key.
            var statisticExisted = _dbContext.ETLArticleStatisticByPublishStartDates.Where(x => 
                x.ApplicationId == applicationId
                && x.PublishStartDate >= model.PublishStartDateFrom &&
                 x.PublishStartDate <= model.PublishStartDateTo
                || articleIds.Contains(x.Id));

            _dbContext.ETLArticleStatisticByPublishStartDates.RemoveRange(statisticExisted);
            // Every new row is stamped with creation tracking for the internal system user and
            // tagged with the application before the insert.
            foreach (var statistic in datas.ToList())
            {
                statistic.CreateTracking(Constants.UserConstants.InternalSystemUserId);
                statistic.ApplicationId = applicationId;
            };
            _dbContext.ETLArticleStatisticByPublishStartDates.AddRange(datas);
            
            // The removals and inserts go to the database in this one call, so if it fails,
            // neither set is saved.
            await _dbContext.SaveChangesAsync();
        }
        /// <summary>
        /// Collects every article published in the range, fetching page after page, and maps each
        /// one to an unsaved statistic row.
        /// </summary>
        protected virtual async Task<IEnumerable<ETLArticleStatisticByPublishStartDate>> SelectDataTaskStatistics(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            var listArticles = new List<ArticleBaseModel>();
            // The first call asks for pages of 9999 articles, and its TotalPages value decides how
            // many more calls follow.
            var articles = await _articleRepository.GetAllAsync(applicationId, new ArticleQueryModel { PageSize = 9999, PublishDateFrom = model.PublishStartDateFrom,
                PublishDateTo = model.PublishStartDateTo, UseSearchEngine = true });
            listArticles.AddRange(articles.Content.ToList());

            // For example, if TotalPages is 3, pages 2 and 3 are then requested with the same date
            // range, page size and source.
            if (articles.TotalPages >= 2)
            {
                for (int i = 2; i <= articles.TotalPages; i++)
                {
                    var results = await _articleRepository.GetAllAsync(applicationId, new ArticleQueryModel
                    {
                        PageSize = 9999,
                        CurrentPage = i,
                        PublishDateFrom = model.PublishStartDateFrom,
                        PublishDateTo = model.PublishStartDateTo,
                        UseSearchEngine = true
                    });

                    listArticles.AddRange(results.Content);
                }
            }
            var listSeoUri = listArticles.Select(x => x.SeoUri.ToString()).ToList();

            var datas = new List<ETLArticleStatisticByPublishStartDate>();
            foreach (var article in listArticles)
            {
                // A null main category becomes Guid.Empty, a null storyline type becomes an empty
                // string (otherwise its ToString text), and null or 0 page views are looked up by
                // the article's link. The title passes through NewsHelper.StripHtml.
                // PublishStartDate must have a value on each article, or .Value throws.
                datas.Add(new ETLArticleStatisticByPublishStartDate()
                {
                    Id = article.Id,
                    Name = NewsHelper.StripHtml(article.Title),
                    Uri = article.SeoUri,
                    MainCategoryId = article.MainCategoryId ?? Guid.Empty,
                    MainCategoryName = article.MainCategoryName,
                    StorylineType = article.StorylineType is null ? string.Empty : article.StorylineType.Value.ToString(),
                    StorylineName = article.StorylineTypeName,
                    Authors = article.Authors,
                    PageViews = article.PageViews == null || article.PageViews == 0 ? (await _articleExtendRepository.GetArticlePageViewUrl(applicationId,article.SeoUri)).PageView : article.PageViews,
                    PublishStartDate = article.PublishStartDate.Value,
                    WorkflowState = article.WorkflowState
                });
            }
            return datas;
        }

        private string BuildSortExpression(ETLArticleStatisticByPublishStartDateQueryModel queryModel)

        {
            // A blank sort falls back to "+Name"; any other value goes through
            // QueryUtils.FormatSortInput.
            return string.IsNullOrWhiteSpace(queryModel.Sort) ? "+Name" : QueryUtils.FormatSortInput(queryModel.Sort);
        }

        /// <summary>
        /// Builds the WHERE clause and fills conditionParameters in the same pass, so each
        /// placeholder placed in the SQL has a matching entry. User input goes only into
        /// parameters, never into the SQL text.
        /// </summary>
        protected virtual async Task<string> BuildQueryExpression(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel,
            Dictionary<string, dynamic> conditionParameters)
        {
            // "0<1" is always true, so every later filter can simply add " AND ..." with no check
            // for whether it is the first condition.
            string whereStatement = "0<1 AND [ApplicationId] = @ApplicationId ";
            conditionParameters.TryAdd("@ApplicationId", applicationId);

            // Author filters are checked against the JSON array in AuthorsJson. Because they are
            // joined with AND inside one EXISTS, a single author entry must satisfy all the given
            // filters at once. For example, an AuthorId together with the name "An" matches only
            // if that same user's name contains "An".
            if (queryModel.AuthorId != null || !string.IsNullOrEmpty(queryModel.AuthorPseudonym) || !string.IsNullOrEmpty(queryModel.AuthorName))
            {
                string authorSql = string.Empty;
                string sqlCondition = string.Empty;
                authorSql += @"  EXISTS (
             SELECT 1
            FROM OPENJSON([AuthorsJson])WITH (
            [UserId] uniqueidentifier '$.UserId',
            [AuthorName] nvarchar(400) '$.AuthorName',
            [AuthorPseudonym] nvarchar(400) '$.AuthorPseudonym'
            ) AS [Author]
            WHERE 0<1  AuthorSqlCondition
)
";
                if (queryModel.AuthorId != null)
                {
                    sqlCondition += $" AND  [Author].[UserId] = @AuthorId";
                    conditionParameters.TryAdd("@AuthorId", queryModel.AuthorId.Value);
                }
                if (!string.IsNullOrEmpty(queryModel.AuthorName))
                {
                    sqlCondition += " AND [Author].[AuthorName] Like N'%' + @AuthorName + N'%'";
                    conditionParameters.TryAdd("@AuthorName", queryModel.AuthorName);
                }
                if (!string.IsNullOrEmpty(queryModel.AuthorPseudonym))
                {
                    sqlCondition += " AND [Author].[AuthorPseudonym] Like N'%' + @AuthorPseudonym + N'%'";
                    conditionParameters.TryAdd("@AuthorPseudonym", queryModel.AuthorPseudonym);
                }
                // The placeholder is replaced with the AND conditions gathered above, so the inner
                // WHERE reads "0<1 AND ...".
                authorSql = authorSql.Replace("AuthorSqlCondition", sqlCondition);

                whereStatement = whereStatement + $"AND ({authorSql})";

            }

            // Keyword matching is grouped in parentheses, so its ORs cannot escape the AND chain
            // around it.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var keywordsSql = BuildSearchExpression(queryModel.ListTextSearch, conditionParameters);
                whereStatement += $" AND ({keywordsSql})";
            }

            if (!string.IsNullOrEmpty(queryModel.StorylineType))
            {
                whereStatement += $" AND [StorylineType]=@StorylineType ";
                conditionParameters.TryAdd($"@StorylineType", queryModel.StorylineType);
            }
            if (queryModel.MainCategoryId != null)
            {
                whereStatement += $" AND [MainCategoryId]=@MainCategoryId ";
                conditionParameters.TryAdd($"@MainCategoryId", queryModel.MainCategoryId);
            }
            if (queryModel.PublishStartDateFrom != null)
            {
                whereStatement += " AND [PublishStartDate] >= @PublishStartDateFrom ";
                conditionParameters.TryAdd("@PublishStartDateFrom", queryModel.PublishStartDateFrom.Value);
            }
            if (queryModel.PublishStartDateTo != null)
            {
                whereStatement += " AND [PublishStartDate] <= @PublishStartDateTo ";
                conditionParameters.TryAdd("@PublishStartDateTo", queryModel.PublishStartDateTo.Value);
            }
            // Each state gets its own numbered parameter. The leading comma is then cut off, so
            // the states A and B give "IN (@WorkflowState0,@WorkflowState1)".
            if (queryModel.WorkflowStates is not null && queryModel.WorkflowStates.Any())
            {

                var workflowStateValues = "";
                for (int i = 0; i < queryModel.WorkflowStates.Count; i++)
                {
                    workflowStateValues += $",@WorkflowState{i}";
                    conditionParameters.TryAdd($"@WorkflowState{i}", queryModel.WorkflowStates[i]);
                }
                whereStatement += $" AND ([WorkflowState] IN ({workflowStateValues.Substring(1, workflowStateValues.Length - 1)})) ";
            }
            
            return whereStatement;
        }

        /// <summary>
        /// Joins with OR a contains-test for every keyword across Name and Uri, so a row matches if
        /// any keyword appears in either column. The caller passes a non-empty list, because an
        /// empty one would leave the string too short for the slice below.
        /// </summary>
        protected virtual string BuildSearchExpression(IEnumerable<string> keywords, Dictionary<string, dynamic> conditionParameters)
        {
            string where = string.Empty;

            string[] columnNames = new string[]
            {
                nameof(ETLArticleStatisticByPublishStartDate.Name),
                nameof(ETLArticleStatisticByPublishStartDate.Uri),
                
            };
            for (int i = 0; i < keywords.Count(); i++)
            {
                // A null keyword becomes an empty string, and LIKE '%%' then matches every
                // non-null value.
                var keyword = keywords.ElementAt(i) ?? "";
                var keywordParamName = $"@Keyword{i}";
                conditionParameters.TryAdd(keywordParamName, keyword);
                where += $" OR" + BuildContainsQueryString(columnNames, keywordParamName, true);

            }

            // Every keyword block starts with " OR", so cutting off the first three characters
            // removes only the leading one. Two keywords thus give "[Name] ... @Keyword0 ... OR
            // [Uri] ... @Keyword0 ... OR [Name] ... @Keyword1 ... OR [Uri] ... @Keyword1 ...".
            where = where[3..];

            return where;
        }
        protected virtual string BuildContainsQueryString(IEnumerable<string> columnNames, string paramName, bool isRemoveFirstKeyword)
        {
            string dynamicQuery = string.Empty;
            foreach (var columnName in columnNames)
            {
                dynamicQuery += $" OR [{columnName}] LIKE N'%' + {paramName} + N'%'";
            }
            if (isRemoveFirstKeyword)
            {
                dynamicQuery = dynamicQuery.Substring(3);
            }
            return dynamicQuery;
        }

    }

}
