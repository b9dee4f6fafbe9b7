/*
 * Stand-in for SQL Server, which is not on these machines: tests and the example call
 * UseSqliteInPlaceOfSqlServer after RegisterNewsMngExtendComponents, so that the context that was
 * registered with UseSqlServer runs on a SQLite file instead. SQL that only SQL Server speaks
 * (EXEC of a procedure, OPENJSON) does not run on it.
 */
using System.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SqlServerStandIn
{
    public static class SqliteInPlaceOfSqlServer
    {
        public static IServiceCollection UseSqliteInPlaceOfSqlServer<TContext>(this IServiceCollection services, string connectionString)
            where TContext : DbContext
        {
            services.RemoveAll<IDbContextOptionsConfiguration<TContext>>();
            services.ConfigureDbContext<TContext>(options => options.UseSqlite(connectionString));
            // EF Core keeps Guids in SQLite as upper-case text; Dapper's queries must do the same.
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
            SqlMapper.AddTypeHandler(new GuidAsTextHandler());
            return services;
        }

        private class GuidAsTextHandler : SqlMapper.TypeHandler<Guid>
        {
            public override void SetValue(IDbDataParameter parameter, Guid value)
            {
                parameter.DbType = DbType.String;
                parameter.Value = value.ToString().ToUpperInvariant();
            }

            public override Guid Parse(object value) => Guid.Parse(value.ToString());
        }
    }
}
