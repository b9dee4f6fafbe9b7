using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState
{
    /// <summary>
    /// Statistics by workflow state, plus the report exports. Each export returns its file in
    /// memory.
    /// </summary>
    public interface IETLArticleReportByWorkflowStateService
    {
        Task<List<GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel);
        Task<List<GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel);
        /// <summary>
        /// Job chạy hàng đêm lưu lại số Bản tin mới tạo mỗi ngày và số lượng theo từng trạng thái
        /// </summary>
        void JobSaveAsync(Guid applicationId, DateTime date);
        /// <summary>
        /// Xuất file Excel báo cáo thống kê bài viết
        /// </summary>
        Task<MemoryStream> ExportExcelArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
        /// <summary>
        /// Xuất file DocX báo cáo thống kê bài viết
        /// </summary>
        Task<MemoryStream> ExportDocxArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model);
        /// <summary>
        /// Xuất file DocX báo cáo bài viết tạo mới
        /// </summary>
        Task<MemoryStream> ExportETLArticleStatisticByPublishStartDate(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel);
    }
}
