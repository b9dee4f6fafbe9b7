using Microsoft.EntityFrameworkCore;
using GALREVAN.NewsMng.ExtendEntities;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;

namespace GALREVAN.NewsMng.ExtendDb
{
    /// <summary>
    /// The extend layer's tables. Each table is named after its DbSet property, which the Dapper
    /// queries rely on.
    /// </summary>
    public class NewsMngExtendDbContext : DbContext
    {
        public NewsMngExtendDbContext(DbContextOptions<NewsMngExtendDbContext> options) : base(options)
        {
        }

        public DbSet<ETLArticleStatisticByPublishStartDate> ETLArticleStatisticByPublishStartDates { get; set; }
        public DbSet<ETLArticleStatisticcs> ETLArticleStatisticcs { get; set; }
        public DbSet<ETLArticleReportByWorkflowState> ETLArticleReportByWorkflowStates { get; set; }
    }
}
