/*
 * Reads page view counts for article URLs by running the GetArticlePageViewUrl stored procedure
 * through Dapper on the EF Core context's database connection. The single-URL overload returns one
 * UriPageView. The list overload sends all URLs as one comma-separated @Urls value and returns
 * every row. GetArticlePageView calls the list overload with each article's SeoUri, then matches
 * the rows back to the articles.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendDb;

namespace GALREVAN.NewsMng.ExtendBusiness.ArticleExtend
{
    public class ArticleExtendRepository : IArticleExtendRepository
    {
        private readonly NewsMngExtendDbContext _dbcontext;
        private readonly IArticleRepository _articleRepository;

        public ArticleExtendRepository(IArticleRepository articleRepository, NewsMngExtendDbContext dbcontext)
        {
            _dbcontext = dbcontext;
            _articleRepository = articleRepository;
        }

        public async Task<UriPageView> GetArticlePageViewUrl(Guid applicationId, string url)
        {
            var result = new UriPageView();
            // A null or empty string returns an empty UriPageView without calling the database,
            // because a string counts as a sequence of characters.
            if (url == null || !url.Any()) return result;
            var sql = "EXEC [dbo].[GetArticlePageViewUrl] @Urls = @Urls;";
            var rt = await _dbcontext.Database.GetDbConnection().QueryAsync<UriPageView>(sql, new { Urls = url });
            // Only the first row is kept, and an empty result falls back to the empty default.
            return rt != null && rt.Any() ? rt.First() : result;
        }

        public async Task<List<ArticleViewPage>> GetArticlePageView(Guid applicationId, List<ArticleBaseModel> articles)
        {
            // Each SeoUri is turned into a string, so the rows come back keyed by the text form of
            // the URI.
            var uriPageViews = await GetArticlePageViewUrl(applicationId, articles.Select(x => x.SeoUri.ToString()).ToList());
            // This is a left join on SeoUri: for articles A and B, with a row only for A showing
            // 120, the result is A with 120 and B with 0. An article whose URI matches several
            // rows appears once per row.
            return (from a in articles
                    join b in uriPageViews on a.SeoUri equals b.Uri into temp
                    from tempViewPage in temp.DefaultIfEmpty()
                    select new ArticleViewPage
                    {
                        ArticleId = a.Id,
                        Url = a.SeoUri,
                        PageView = tempViewPage != null ? tempViewPage.PageView : 0,
                    }).ToList();
        }

        public async Task<List<UriPageView>> GetArticlePageViewUrl(Guid applicationId, List<string> url)
        {
            var result = new List<UriPageView>();
            if (url == null || !url.Any()) return result;
            // For example, ["a", "b"] becomes "a,b", so the procedure gets a single parameter.
            var urlString = string.Join(",", url);
            var sql = "EXEC [dbo].[GetArticlePageViewUrl] @Urls = @Urls;";
            var rt = await _dbcontext.Database.GetDbConnection().QueryAsync<UriPageView>(sql, new { Urls = urlString });
            // Every returned row is kept, and no rows gives an empty list.
            return rt != null && rt.Any() ? rt.ToList() : result;
        }
    }
}
