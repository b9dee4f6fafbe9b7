/*
 * This is the contract the service implements. SaveAsync computes and stores monthly counts,
 * GetAsync reads one stored row, and JobSaveAsync queues SaveAsync in the background for a date's
 * month and year.
 */
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic
{
    public interface IETLArticleStatisticService
    {
        Task<List<ETLArticleStatisticcs>> SaveAsync(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel);
        Task<ETLArticleStatisticcs> GetAsync(Guid applicationId, ETLArticleStatisticcsQueryModel queryModel);
        void JobSaveAsync(Guid applicationId, DateTime date);
    }
}
