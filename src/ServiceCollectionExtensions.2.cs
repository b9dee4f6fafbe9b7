/*
 * Registers the extend layer's components in dependency injection. It reads database settings from
 * the NewsExtendDBSettings configuration section, exposes them as a singleton and uses their
 * connection string for a pooled SQL Server context. The report and statistics services and
 * repositories and the article extend repository are scoped, so each scope shares one context
 * instance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate;
using GALREVAN.NewsMng.ExtendDb;

namespace GALREVAN.NewsMng.ExtendBusiness
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterNewsMngExtendComponents(this IServiceCollection services, IConfiguration configuration)
        {
            var dbSettings = configuration.GetSection("NewsExtendDBSettings").Get<NewsExtendDBSettings>();

            services.AddSingleton(typeof(NewsExtendDBSettings), dbSettings);
            // The context is pooled with a pool size of 1024.
            services.AddDbContextPool<NewsMngExtendDbContext>(options =>
            {
                options.UseSqlServer(dbSettings.ConnectionString);
            }, 1024);

            services.AddScoped<IETLArticleReportByWorkflowStateService, ETLArticleReportByWorkflowStateService>();
            services.AddScoped<IETLArticleReportByWorkflowStateRepository, ETLArticleReportByWorkflowStateRepository>();
            services.AddScoped<IETLArticleStatisticByPublishStartDateRepository, ETLArticleStatisticByPublishStartDateRepository>();
            services.AddScoped<IETLArticleStatisticByPublishStartDateService, ETLArticleStatisticByPublishStartDateService>();
            services.AddScoped<IArticleExtendRepository,ArticleExtendRepository>();

            return services;
        }
    }
}
