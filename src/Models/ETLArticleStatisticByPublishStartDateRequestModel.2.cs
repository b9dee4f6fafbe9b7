namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    /// <summary>
    /// Gives the inclusive publish start date range that SaveAsync rebuilds.
    /// </summary>
    public class ETLArticleStatisticByPublishStartDateRequestModel
    {
        public DateTime PublishStartDateFrom { get; set; }
        public DateTime PublishStartDateTo { get; set; }

    }
}
