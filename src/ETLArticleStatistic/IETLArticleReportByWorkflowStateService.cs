/*
 * Declares the service over workflow-state article reports: saving and reading by query model, a
 * date-driven job entry point, and export of a query's result as Excel or Word.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleReport;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic
{
    public interface IETLArticleReportByWorkflowStateService
    {
        Task<List<ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel);
        Task<List<ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel);
        /// <summary>
        /// Returns void rather than a Task, so callers have no completion or failure to await; it
        /// takes a single date instead of a query model.
        /// </summary>
        void JobSaveAsync(Guid applicationId, DateTime date);

        /// <summary>
        /// Each export returns its document as a MemoryStream, built from the same query model
        /// GetAsync takes.
        /// </summary>
        Task<MemoryStream> ExportExcelArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
        Task<MemoryStream> ExportDocxArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
    }
}
