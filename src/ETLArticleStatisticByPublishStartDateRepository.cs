/*
 * Rebuilds and reads per-application article statistics grouped by publish start date. SaveAsync
 * runs a stored procedure through Dapper on the context's own connection to compute fresh rows for
 * a date range. It then removes the stored rows in that range, stamps and adds the new rows, and
 * commits once. GetAllAsync narrows the stored rows by application and optional filters, then
 * pages and sorts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;
using GALREVAN.NewsMng.ExtendEntities;

namespace GALREVAN.NewsMng.ExtendBusiness
{
    public class ETLArticleStatisticByPublishStartDateRepository : IETLArticleStatisticByPublishStartDateRepository
    {
        private readonly NewsMngExtendDbContext _dbContext;

        public ETLArticleStatisticByPublishStartDateRepository(NewsMngExtendDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Each filter applies only when its value is set. A null or empty string, a null id or
        /// date, or a null or empty state list leaves that column unfiltered. Both date bounds are
        /// inclusive.
        /// </summary>
        public virtual async Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            var query = _dbContext.ETLArticleStatisticByPublishStartDates.Where(x => x.ApplicationId == applicationId);

            if (!string.IsNullOrEmpty(queryModel.StorylineType))
            {
                query = query.Where(x => x.StorylineType == queryModel.StorylineType);
            }

            if (queryModel.MainCategoryId.HasValue)
            {
                query = query.Where(x => x.MainCategoryId == queryModel.MainCategoryId.Value);
            }

            if (queryModel.PublishStartDateFrom.HasValue)
            {
                query = query.Where(x => x.PublishStartDate >= queryModel.PublishStartDateFrom.Value);
            }

            if (queryModel.PublishStartDateTo.HasValue)
            {
                query = query.Where(x => x.PublishStartDate <= queryModel.PublishStartDateTo.Value);
            }

            if (queryModel.AuthorId.HasValue)
            {
                // The entity stores the author id as text, so the Guid is compared through its
                // string form.
                query = query.Where(x => x.AuthorId == queryModel.AuthorId.Value.ToString());
            }

            if (!string.IsNullOrEmpty(queryModel.AuthorName))
            {
                query = query.Where(x => x.AuthorName == queryModel.AuthorName);
            }

            if (!string.IsNullOrEmpty(queryModel.AuthorPseudonym))
            {
                query = query.Where(x => x.AuthorPseudonym == queryModel.AuthorPseudonym);
            }

            // Contains on the list becomes a membership test against WorkflowState, so a row
            // matches when its state is any of the listed states.
            if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
            {
                query = query.Where(x => queryModel.WorkflowStates.Contains(x.WorkflowState));
            }

            // CurrentPage and PageSize must both be set, because reading Value on an empty
            // nullable throws.
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
        }

        /// <summary>
        /// The new rows are computed first, so if the procedure call fails, nothing has been
        /// removed yet.
        /// </summary>
        public virtual async Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            var newData = await SelectDataTaskStatistics(applicationId, model);
            // This uses the same inclusive range the procedure receives. A rerun for, say, 1 to 31
            // March replaces those rows instead of duplicating them.
            var oldData = _dbContext.ETLArticleStatisticByPublishStartDates.Where(x => x.ApplicationId == applicationId &&
                                                                                       x.PublishStartDate >= model.PublishStartDateFrom &&
                                                                                       x.PublishStartDate <= model.PublishStartDateTo);

            _dbContext.ETLArticleStatisticByPublishStartDates.RemoveRange(oldData);
            foreach (var item in newData)
            {
                // Every rebuilt row is stamped as created by the internal system user, not by the
                // caller.
                item.CreateTracking(Framework.Constants.Constants.UserConstants.InternalSystemUserId);
            }
            _dbContext.ETLArticleStatisticByPublishStartDates.AddRange(newData);

            // The removals and additions are only tracked until this point, and they are written
            // together in this one call.
            await _dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// The application id and both range bounds go to the procedure as named parameters, and
        /// Dapper maps the result columns onto entity properties by name.
        /// </summary>
        protected virtual async Task<IEnumerable<ETLArticleStatisticByPublishStartDate>> SelectDataTaskStatistics(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            var dbConnection = _dbContext.Database.GetDbConnection();
            var procName = "ArticleStatisticByPublishStartDate";
            var param = new
            {
                ApplicationId = applicationId,
                FromDate = model.PublishStartDateFrom,
                ToDate = model.PublishStartDateTo
            };

            return await dbConnection.QueryAsync<ETLArticleStatisticByPublishStartDate>(
               procName, param,
               commandType: System.Data.CommandType.StoredProcedure
           );
        }
    }
}
