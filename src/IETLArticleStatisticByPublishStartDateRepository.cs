/*
 * Declares paged reads and saves of article statistics by publish start date, scoped to one
 * application.
 */
using System;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities;

namespace GALREVAN.NewsMng.ExtendBusiness;

public interface IETLArticleStatisticByPublishStartDateRepository
{
    /// <summary>
    /// Reads use a query model and return a Pagination wrapper; saves use a separate request model.
    /// </summary>
    Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId,
        ETLArticleStatisticByPublishStartDateQueryModel queryModel);

    Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model);
}
