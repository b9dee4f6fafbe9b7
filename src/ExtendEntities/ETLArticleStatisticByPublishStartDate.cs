using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.NewsMng.Business.Models;
using Newtonsoft.Json;

namespace GALREVAN.NewsMng.ExtendEntities
{
    /// <summary>
    /// One article's statistics row, keyed by the article's id.
    /// </summary>
    public class ETLArticleStatisticByPublishStartDate : TrackedEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string? Name { get; set; }
        public string? Uri { get; set; }
        public Guid MainCategoryId { get; set; }
        public string? MainCategoryName { get; set; }
        public string? StorylineType { get; set; }
        public string? StorylineName { get; set; }
        public int? PageViews { get; set; }
        public DateTime? PublishStartDate { get; set; }
        public string? WorkflowState { get; set; }

        /// <summary>
        /// The authors as a JSON array of UserId, AuthorName and AuthorPseudonym, which the author
        /// filters read.
        /// </summary>
        public string? AuthorsJson { get; set; }

        [NotMapped]
        public List<ArticleAuthorModel> Authors
        {
            get => JsonConvert.DeserializeObject<List<ArticleAuthorModel>>(AuthorsJson ?? "[]");
            set => AuthorsJson = JsonConvert.SerializeObject(value);
        }
    }
}
