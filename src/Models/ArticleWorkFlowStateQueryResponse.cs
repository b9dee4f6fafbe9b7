/*
 * Pairs a workflow state name with an integer article count.
 */
namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ArticleWorkFlowStateQueryResponse
    {
        public string WorkflowState { get; set; }
        public int NumberOfArticle { get; set; }
    }
}
