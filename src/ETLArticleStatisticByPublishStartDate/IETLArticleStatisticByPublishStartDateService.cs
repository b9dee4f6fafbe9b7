/*
 * Declares the same two operations as IETLArticleStatisticByPublishStartDateRepository at service
 * level, with identical signatures: a paged listing of statistics by publish start date, and
 * saving them.
 */
using GALREVAN.Framework.Common;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate
{
    public interface IETLArticleStatisticByPublishStartDateService
    {
        Task<Pagination<GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel);
        Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model);
    }
}
