/*
 * Holds filter values for a workflow state report: a publish start date range whose bounds are not
 * nullable, a list of workflow states, an optional author id, name or pseudonym, and an optional
 * category, storyline type id and Type.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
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
