/*
 * Service contract matching the publish-start-date repository member for member, with the same
 * parameters and the same paged result.
 */
using System;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities;

namespace GALREVAN.NewsMng.ExtendBusiness;

public interface IETLArticleStatisticByPublishStartDateService
{
    Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId,
        ETLArticleStatisticByPublishStartDateQueryModel queryModel);
    /// <summary>
    /// The returned Task carries no value, so callers learn only that the save completed or threw.
    /// </summary>
    Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model);
}
