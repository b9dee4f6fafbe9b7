/*
 * Filter for statistics: Month 0 means all months, and a null CaTegoryId or empty Type means no
 * filter.
 */
using System;

namespace GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleStatisticcs
{
    public class ETLArticleStatisticcsQueryModel
    {
        public Guid? CaTegoryId { get; set; }
        public string? Type { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
