/*
 * Holds one category's counts within one saved report. ApplicationId, PublishStartDateFrom and
 * PublishStartDateTo tell which saved report a row belongs to, and each int column counts one
 * workflow state.
 */
namespace GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity
{
    /// <summary>
    /// One category's article counts by workflow state over a publish-date range.
    /// </summary>
    public class ETLArticleReportByWorkflowState
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public DateTime PublishStartDateFrom { get; set; }
        public DateTime PublishStartDateTo { get; set; }
        /// <summary>
        /// Guid.Empty stands for articles that had no main category.
        /// </summary>
        public Guid CategoryId { get; set; }
        public string? CategoryName { get; set; }
        public int TotalAmount { get; set; }
        public int DaXuatBan { get; set; }
        public int DangSoanThao { get; set; }
        public int ChoBTVbienTap { get; set; }
        public int ChoTPPTKTSduyet { get; set; }
        public int BiGoXuatBan { get; set; }
        public int BiTraLai { get; set; }
        public int ChoTBTduyet { get; set; }
        public int ChoPTBTduyet { get; set; }
        public int ChoTPPPVduyet { get; set; }
        public int ChoTPPTKTSphanCongBienTap { get; set; }
    }
}
