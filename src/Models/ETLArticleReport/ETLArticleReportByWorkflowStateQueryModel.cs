/*
 * Holds the criteria for a workflow-state article report. The two publish dates always carry a
 * value and default to DateTime.MinValue, while the list, ids and strings can be left unset.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleReport
{
    public class ETLArticleReportByWorkflowStateQueryModel
    {
        public DateTime PublishStartDateFrom { get; set; }
        public DateTime PublishStartDateTo { get; set; }
        public List<string> WorkflowStates { get; set; }
        public Guid? AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorPseudonym { get; set; }
        public Guid? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public Guid? StorylineTypeId { get; set; }
        public string Type { get; set; }
    }
}
