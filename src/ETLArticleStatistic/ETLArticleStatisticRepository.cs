/*
 * Stores and reads monthly article statistic rows through the Entity Framework context. SaveAsync
 * replaces, item by item, any row with the same application, month, year, category and type, and
 * commits each item on its own, so a failure partway through the list leaves the earlier items
 * saved. GetAsync runs the filter built by the overridable BuildQuery and returns its first match.
 */
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs;
using GALREVAN.NewsMng.ExtendDb;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic
{
    public class ETLArticleStatisticRepository : IETLArticleStatisticRepository
    {
        private readonly NewsMngExtendDbContext _dataContext;

        public ETLArticleStatisticRepository(NewsMngExtendDbContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Returns null when no stored row matches the filter, such as a month not computed yet.
        /// </summary>
        public async Task<ETLArticleStatisticcs> GetAsync(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel)
        {
            return await BuildQuery(applicationId, queryModel).FirstOrDefaultAsync();
        }

        public async Task<List<ETLArticleStatisticcs>> SaveAsync(Guid applicationId, List<ETLArticleStatisticcs> eTLArticleStatisticcs)
        {
            foreach (var item in eTLArticleStatisticcs)
            {
                try
                {
                    // Only the row of the same application, month, year, category and type is
                    // replaced; the rows of other applications, categories or types stay.
                    var check = await _dataContext.ETLArticleStatisticcs.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Month == item.Month && x.Year == item.Year
                        && x.CategoryId == item.CategoryId && x.ArticleType == item.ArticleType);
                    if (check != null)
                    {
                        _dataContext.ETLArticleStatisticcs.Remove(check);
                    }
                    await _dataContext.ETLArticleStatisticcs.AddAsync(item);
                    // The removal and the insert go out in the same SaveChangesAsync, so for this
                    // item the old row is not deleted without the new one also being written.
                    await _dataContext.SaveChangesAsync();

                }
                catch (Exception ex)
                {
                    // Any failure, database errors included, reaches the caller as an
                    // ArgumentException carrying only the original message text.
                    throw new ArgumentException($"{ex.Message}");
                }


            }
            return eTLArticleStatisticcs;
        }

        protected virtual IQueryable<ETLArticleStatisticcs> BuildQuery(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel)
        {
            // Year and application are always filtered, so a Year of 0 matches only rows stored
            // with 0; the filters below are added only when their value is set.
            var query = _dataContext.ETLArticleStatisticcs.AsNoTracking().Where(x => x.Year == queryModel.Year && x.ApplicationId == applicationId);

            // Month 0 drops the month filter, so every month of the year matches and GetAsync
            // returns just one of those rows.
            if (queryModel.Month != 0)
            {
                query = query.Where(x => x.Month == queryModel.Month);
            }
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                query = query.Where(x => x.ArticleType == queryModel.Type);
            }
            // A null category adds no filter at all; rows computed for all categories are stored
            // with Guid.Empty, so a caller wanting only those must pass Guid.Empty.
            if (queryModel.CaTegoryId.HasValue)
            {
                query = query.Where(x => x.CategoryId == queryModel.CaTegoryId.Value);
            }
            return query;
        }
    }
}
