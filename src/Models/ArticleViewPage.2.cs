/*
 * Carries an article id and URL with a nullable page view count that starts at 0.
 */
namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class ArticleViewPage
    {
        public Guid ArticleId { get; set; }
      
        public string Url { get; set; }
        public int? PageView { get; set; } = 0;
    }

}
