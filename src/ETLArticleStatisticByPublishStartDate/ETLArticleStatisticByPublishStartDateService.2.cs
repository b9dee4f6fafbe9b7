/*
 * Gives callers access to the publish-start-date statistics by passing both operations unchanged
 * to the injected repository. GetAllAsync returns the repository's paged rows, and SaveAsync
 * starts its rebuild for a date range. No validation or extra logic sits here, and both methods
 * are virtual so a subclass can wrap them.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;
using GALREVAN.NewsMng.ExtendEntities;
using System.Data.Common;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate
{
    using ETLArticleStatisticByPublishStartDate = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticByPublishStartDate;

    public class ETLArticleStatisticByPublishStartDateService : IETLArticleStatisticByPublishStartDateService
    {
        private readonly IETLArticleStatisticByPublishStartDateRepository _publishStartDateRepository;
        /// <summary>
        /// The repository arrives through dependency injection, registered as scoped next to this
        /// service.
        /// </summary>
        public ETLArticleStatisticByPublishStartDateService(IETLArticleStatisticByPublishStartDateRepository publishStartDateRepository)
        {
            _publishStartDateRepository = publishStartDateRepository;
        }

        public virtual async Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            return await _publishStartDateRepository.GetAllAsync(applicationId, queryModel);
        }

        public virtual async Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            await _publishStartDateRepository.SaveAsync(applicationId, model);
        }
    }
}
