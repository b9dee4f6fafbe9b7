/*
 * Paging and sorting filters for listing statistic rows; BuildQueryExpression skips any null or
 * empty field here, and it treats both publish dates as inclusive bounds.
 */
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ETLArticleStatisticByPublishStartDateQueryModel: PaginationRequest
    {
        public string StorylineType { get; set; }
        public Guid? MainCategoryId { get; set; }
        public DateTime? PublishStartDateFrom { get; set; }
        public DateTime? PublishStartDateTo { get; set; }
        public Guid? AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorPseudonym { get; set; }
        public List<string> WorkflowStates { get; set; }
    }
}
