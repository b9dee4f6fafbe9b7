using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.Models;

namespace GALREVAN.NewsMng.ExtendBusiness.ArticleExtend
{
    /// <summary>
    /// Page-view lookups by article link. applicationId is accepted on every call.
    /// </summary>
    public interface IArticleExtendRepository
    {
        /// <summary>
        /// Lấy URI và PageView from GetArticlePageViewUrl
        /// </summary>
        Task<UriPageView> GetArticlePageViewUrl(Guid applicationId, string url);

        /// <summary>
        /// Returns one entry per matched row for each article. An article with no matching link
        /// gets a page view of 0.
        /// </summary>
        Task<List<ArticleViewPage>> GetArticlePageView(Guid applicationId, List<ArticleBaseModel> articles);

        /// <summary>
        /// Lấy URI và PageView from GetArticlePageViewUrl
        /// </summary>
        Task<List<UriPageView>> GetArticlePageViewUrl(Guid applicationId, List<string> url);
    }
}
