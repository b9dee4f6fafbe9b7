/*
 * Pairs a URI string with a nullable page view count defaulting to zero.
 */
namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    public class UriPageView
    {
        public string Uri { get; set; }
        public int? PageView { get; set; } = 0;
    }
}
