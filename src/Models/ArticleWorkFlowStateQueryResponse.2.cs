/*
 * Pairs a workflow state name with the number of articles in it.
 */
namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ArticleWorkFlowStateQueryResponse
    {
        public string WorkflowState { get; set; }
        public int NumberOfArticle { get; set; }
    }
}
