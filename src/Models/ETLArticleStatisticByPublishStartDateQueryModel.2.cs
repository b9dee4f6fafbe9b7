using GALREVAN.Framework.Common;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    /// <summary>
    /// Paged filters for reading the statistics table. In BuildQueryExpression, each property that
    /// is set adds one AND clause, and null or empty ones are ignored.
    /// </summary>
    public class ETLArticleStatisticByPublishStartDateQueryModel : PaginationRequest
    {
        public string? StorylineType {  get; set; }
        public Guid? MainCategoryId { get; set; }
        public DateTime? PublishStartDateFrom { get; set; }
        public DateTime? PublishStartDateTo { get; set; }
        public Guid? AuthorId { get; set; }
        public string? AuthorName { get; set; }
        public string? AuthorPseudonym { get; set; }
        public List<string>? WorkflowStates { get; set; }
    }
}
