/*
 * A thin service over the statistic repository that passes the application id and models straight
 * through. Paging defaults, filter building, data collection and the delete-then-insert refresh
 * all happen in the repository. This class adds no checks or changes of its own.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Common;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;
using GALREVAN.NewsMng.ExtendEntities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate
{
    using ETLArticleStatisticByPublishStartDate = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticByPublishStartDate;

    public class ETLArticleStatisticByPublishStartDateService : IETLArticleStatisticByPublishStartDateService
    {
        private readonly IETLArticleStatisticByPublishStartDateRepository _publishStartDateRepository;

        public ETLArticleStatisticByPublishStartDateService(IETLArticleStatisticByPublishStartDateRepository publishStartDateRepository)
        {
            _publishStartDateRepository = publishStartDateRepository;
            
        }
        /// <summary>
        /// Returns the repository's page as it is, including the defaults the repository writes
        /// into queryModel.
        /// </summary>
        public virtual async Task<Pagination<ETLArticleStatisticByPublishStartDate>> GetAllAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            return await _publishStartDateRepository.GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Awaits the repository's rebuild, so any failure from the database save reaches the
        /// caller.
        /// </summary>
        public virtual async Task SaveAsync(Guid applicationId, ETLArticleStatisticByPublishStartDateRequestModel model)
        {
            await _publishStartDateRepository.SaveAsync(applicationId, model);
        }
    }
}
