/*
 * Exposes the publish-start-date statistics operations by passing each call, with its arguments
 * unchanged, to the injected repository. The repository does all filtering, paging and rebuilding.
 */
using System;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities;

namespace GALREVAN.NewsMng.ExtendBusiness
{
    public class ETLArticleStatisticByPublishStartDateService : IETLArticleStatisticByPublishStartDateService
    {
        private readonly IETLArticleStatisticByPublishStartDateRepository _publishStartDateRepository;

        public ETLArticleStatisticByPublishStartDateService(IETLArticleStatisticByPublishStartDateRepository publishStartDateRepository)
        {
            _publishStartDateRepository = publishStartDateRepository;
        }

        /// <summary>
        /// Paging, sorting and any exceptions come straight from the repository's GetAllAsync.
        /// </summary>
        public virtual async Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            return await _publishStartDateRepository.GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Starts the repository's rebuild of the stored rows for the request's date range.
        /// </summary>
        public virtual async Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            await _publishStartDateRepository.SaveAsync(applicationId, model);
        }
    }
}
