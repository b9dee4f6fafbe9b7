/*
 * Declares storage for article report rows grouped by workflow state, scoped by application id and
 * filtered by a query model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleReport;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic;

public interface IETLArticleReportByWorkflowStateRepository
{
    /// <summary>
    /// Save and read take the same query model and both return the entity list, so a save also
    /// gives rows back to the caller.
    /// </summary>
    Task<List<ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
    Task<List<ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
   
}
