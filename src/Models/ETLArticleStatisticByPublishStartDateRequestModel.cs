/*
 * The publish date range whose statistic rows SaveAsync rebuilds, with both bounds inclusive.
 */
using System;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ETLArticleStatisticByPublishStartDateRequestModel
    {
        public DateTime PublishStartDateFrom { get; set; }
        public DateTime PublishStartDateTo { get; set; }
    }
}
