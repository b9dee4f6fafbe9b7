/*
 * Declares saving and reading of article report rows by workflow state for one application. Both
 * take the same query model and return a list of ETLArticleReportByWorkflowState entities.
 */
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState
{
    public interface IETLArticleReportByWorkflowStateRepository
    {
        Task<List<GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
        Task<List<GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
    }
}
