using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic
{
    /// <summary>
    /// Persistence for monthly article statistics.
    /// </summary>
    public interface IETLArticleStatisticRepository
    {
        /// <summary>
        /// Replaces any stored row for each item's application, month, year, category and type,
        /// then returns the same list.
        /// </summary>
        Task<List<ETLArticleStatisticcs>> SaveAsync(Guid applicationId, List<ETLArticleStatisticcs> eTLArticleStatisticcs);
        Task<ETLArticleStatisticcs> GetAsync(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel);
    }
}
