/*
 * Registers the news extend layer with dependency injection: binds the "NewsExtendDBSettings"
 * configuration section, exposes it as a singleton, adds a pooled SQL Server DbContext, and adds
 * the scoped report and statistic services and repositories. Call it once at startup, before
 * anything resolves these types.
 */
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.ExtendBusiness.ArticleExtend;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate;
using GALREVAN.NewsMng.ExtendDb;

namespace GALREVAN.NewsMng.ExtendBusiness
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterNewsMngExtendComponents(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            // The section must exist and bind, because the connection string of the pooled context
            // is read from the bound object.
            var dbSettings = configuration.GetSection("NewsExtendDBSettings")
                .Get<NewsExtendDBSettings>();
            services.AddSingleton(typeof(NewsExtendDBSettings), dbSettings);
            // Pooled contexts are reused across scopes, and the pool holds at most 1024 instances.
            services.AddDbContextPool<NewsMngExtendDbContext>(x => x.UseSqlServer(dbSettings.ConnectionString), 1024);
            services.AddScoped<IETLArticleReportByWorkflowStateService, ETLArticleReportByWorkflowStateService>();
            services.AddScoped<IETLArticleReportByWorkflowStateRepository, ETLArticleReportByWorkflowStateRepository>();
            services.AddScoped<IETLArticleStatisticByPublishStartDateRepository, ETLArticleStatisticByPublishStartDateRepository>();
            services.AddScoped<IETLArticleStatisticByPublishStartDateService, ETLArticleStatisticByPublishStartDateService>();
            services.AddScoped<IArticleExtendRepository, ArticleExtendRepository>();
            services.AddScoped<IETLArticleStatisticService, ETLArticleStatisticService>();
            services.AddScoped<IETLArticleStatisticRepository, ETLArticleStatisticRepository>();

            return services;

        }

    }

}
