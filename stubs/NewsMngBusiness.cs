/*
 * Stand-in for the host's business layer (GALREVAN.NewsMng.Business), which the host hands in:
 * the interfaces and models the built files use, NewsHelper.StripHtml, and one in-memory
 * implementation over articles and categories that its creator fills.
 */
using System.Net;
using System.Text.RegularExpressions;
using GALREVAN.Framework.Common;
using GALREVAN.NewsMng.Business.Models;

namespace GALREVAN.NewsMng.Business.Models
{
    public class ArticleQueryModel : PaginationRequest
    {
        public DateTime? PublishDateFrom { get; set; }
        public DateTime? PublishDateTo { get; set; }
        public Guid? MainCategoryId { get; set; }
        public string Type { get; set; }
        public bool UseSearchEngine { get; set; }
    }

    public class ArticleAuthorModel
    {
        public Guid? UserId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorPseudonym { get; set; }
    }

    public class ArticleBaseModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string SeoUri { get; set; }
        public string Type { get; set; }
        public Guid? MainCategoryId { get; set; }
        public string MainCategoryName { get; set; }
        public int? StorylineType { get; set; }
        public string StorylineTypeName { get; set; }
        public List<ArticleAuthorModel> Authors { get; set; } = new List<ArticleAuthorModel>();
        public int? PageViews { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public string WorkflowState { get; set; }
    }

    public class ArticleResponseModel : ArticleBaseModel
    {
        public string WorkflowStatus { get; set; }
    }

    public class CategoryModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}

namespace GALREVAN.NewsMng.Business
{
    public interface IArticleService
    {
        Task<List<ArticleResponseModel>> ListAllAsync(Guid applicationId, ArticleQueryModel queryModel);
    }

    public interface ICategoryService
    {
        Task<CategoryModel> FindAsync(Guid applicationId, Guid id);
    }

    public interface IArticleRepository
    {
        Task<Pagination<ArticleBaseModel>> GetAllAsync(Guid applicationId, ArticleQueryModel queryModel);
    }

    /// <summary>
    /// The business layer over lists held in memory. Publish dates are compared by whole days, both
    /// ends included; a query without PageSize gets every match.
    /// </summary>
    public class InMemoryNewsBusiness : IArticleService, ICategoryService, IArticleRepository
    {
        public List<ArticleResponseModel> Articles { get; set; } = new List<ArticleResponseModel>();
        public List<CategoryModel> Categories { get; set; } = new List<CategoryModel>();

        public Task<List<ArticleResponseModel>> ListAllAsync(Guid applicationId, ArticleQueryModel queryModel)
        {
            return Task.FromResult(Page(Find(queryModel), queryModel).ToList());
        }

        public Task<CategoryModel> FindAsync(Guid applicationId, Guid id)
        {
            return Task.FromResult(Categories.FirstOrDefault(x => x.Id == id));
        }

        public Task<Pagination<ArticleBaseModel>> GetAllAsync(Guid applicationId, ArticleQueryModel queryModel)
        {
            var found = Find(queryModel).ToList();
            var pageSize = queryModel.PageSize ?? Math.Max(found.Count, 1);
            return Task.FromResult(new Pagination<ArticleBaseModel>
            {
                Content = Page(found, queryModel).ToList<ArticleBaseModel>(),
                TotalPages = (found.Count + pageSize - 1) / pageSize,
            });
        }

        private IEnumerable<ArticleResponseModel> Find(ArticleQueryModel query)
        {
            return Articles.Where(x => (query.PublishDateFrom == null || x.PublishStartDate?.Date >= query.PublishDateFrom.Value.Date)
                && (query.PublishDateTo == null || x.PublishStartDate?.Date <= query.PublishDateTo.Value.Date)
                && (query.MainCategoryId == null || x.MainCategoryId == query.MainCategoryId)
                && (string.IsNullOrEmpty(query.Type) || x.Type == query.Type));
        }

        private static IEnumerable<ArticleResponseModel> Page(IEnumerable<ArticleResponseModel> found, ArticleQueryModel query)
        {
            return query.PageSize == null ? found : found.Skip(((query.CurrentPage ?? 1) - 1) * query.PageSize.Value).Take(query.PageSize.Value);
        }
    }
}

namespace GALREVAN.NewsMng.Business.Helpers
{
    public static class NewsHelper
    {
        /// <summary>The text of an HTML fragment: tags removed, entities decoded.</summary>
        public static string StripHtml(string html)
        {
            return html == null ? null : WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty)).Trim();
        }
    }
}
