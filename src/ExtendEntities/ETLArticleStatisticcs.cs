/*
 * Holds one stored row of monthly counts, found by ApplicationId, Month and Year. It has the same
 * ten state columns as the workflow-state report, with DaxuatBan cased differently, plus
 * ArticleType in place of a total and a date range.
 */
namespace GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity
{
    /// <summary>
    /// One month's article counts by workflow state.
    /// </summary>
    public class ETLArticleStatisticcs
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public string? ArticleType { get; set; }
        public Guid CategoryId { get; set; }
        public string? CategoryName { get; set; }
        public int DaxuatBan { get; set; }
        public int BiTraLai { get; set; }
        public int DangSoanThao { get; set; }
        public int ChoTPPPVduyet { get; set; }
        public int ChoTPPTKTSphanCongBienTap { get; set; }
        public int ChoBTVbienTap { get; set; }
        public int ChoTPPTKTSduyet { get; set; }
        public int ChoTBTduyet { get; set; }
        public int ChoPTBTduyet { get; set; }
        public int BiGoXuatBan { get; set; }
    }
}
