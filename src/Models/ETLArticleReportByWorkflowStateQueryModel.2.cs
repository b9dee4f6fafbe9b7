/*
 * Filters for the report grouped by workflow state. The publish start date bounds are
 * non-nullable, so they are always present; the author, category, storyline and type filters are
 * optional.
 */
namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ETLArticleReportByWorkflowStateQueryModel
    {
        public DateTime PublishStartDateFrom { get; set; }
        public DateTime PublishStartDateTo { get; set; }
        public List<string> WorkflowStates { get; set;}
        public Guid? AuthorId { get; set;}
        public string? AuthorName { get; set;}
        public string? AuthorPseudonym { get; set;}
        public Guid? CategoryId { get; set;}
        public string? CategoryName { get; set;}
        public Guid? StorylineTypeId { get; set;}
        public string? Type { get; set;}
    }
}
