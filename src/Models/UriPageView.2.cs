namespace GALREVAN.NewsMng.ExtendBusiness.Models
{
    /// <summary>
    /// Pairs a URI with a nullable page view count that starts at 0.
    /// </summary>
    public class UriPageView
    {
        public string Uri { get; set; }
        public int? PageView { get; set; } = 0;
    }
}
