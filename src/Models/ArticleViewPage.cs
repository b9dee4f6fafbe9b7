/*
 * Pairs an article id and URL with a nullable page view count defaulting to zero.
 */
using System;

namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ArticleViewPage
    {
        public Guid ArticleId { get; set; }
        public string Url { get; set; }
        public int? PageView { get; set; } = 0;
    }
}
