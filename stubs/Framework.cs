/*
 * Stand-in for the maker's GALREVAN.Framework, which is not published: only the members that the
 * built files call. Paging and sorting run through Dapper, mapping through Mapster and Excel files
 * through ClosedXML (see SyncfusionXlsIO.cs).
 */
using System.Data.Common;
using ClosedXML.Excel;
using Dapper;
using GALREVAN.Framework.Common;
using Hangfire.Common;
using Mapster;
using Microsoft.Data.Sqlite;
using Syncfusion.XlsIO;

namespace GALREVAN.Framework.Common
{
    /// <summary>One page of a query's result.</summary>
    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; } = new List<T>();
        public int TotalPages { get; set; }
    }

    /// <summary>Paging, sort ("+Name", "-Name", comma-separated) and keywords of a list request.</summary>
    public class PaginationRequest
    {
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public string Sort { get; set; }
        public List<string> ListTextSearch { get; set; }
    }

    public static class AutoMapperUtils
    {
        /// <summary>Copies the source's properties into a new TDestination.</summary>
        public static TDestination AutoMap<TSource, TDestination>(this TSource source)
        {
            return source.Adapt<TSource, TDestination>();
        }
    }
}

namespace GALREVAN.Framework.Business
{
    public static class QueryUtils
    {
        /// <summary>
        /// Turns a client's sort ("name", "-publishStartDate,+uri") into the "+Name,-PublishStartDate,+Uri" form.
        /// </summary>
        public static string FormatSortInput(string sort)
        {
            return string.Join(",", sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(item => (item[0] == '-' ? "-" : "+") + item.TrimStart('+', '-').Trim())
                .Where(item => item.Length > 1)
                .Select(item => item[0] + char.ToUpperInvariant(item[1]).ToString() + item[2..]));
        }
    }
}

namespace GALREVAN.Framework.Constants
{
    public static class Constants
    {
        public static class UserConstants
        {
            /// <summary>The user that background work is recorded under.</summary>
            public static readonly Guid InternalSystemUserId = new Guid("00000000-0000-0000-0000-000000000001");
        }
    }
}

namespace GALREVAN.Framework.Entities
{
    /// <summary>An entity that records who created it and when.</summary>
    public abstract class TrackedEntity
    {
        public Guid? CreatedByUserId { get; set; }
        public DateTime? CreatedOnDate { get; set; }

        public void CreateTracking(Guid userId)
        {
            CreatedByUserId = userId;
            CreatedOnDate = DateTime.Now;
        }
    }
}

namespace GALREVAN.Framework.DB.Extensions
{
    public static class DbConnectionExtensions
    {
        /// <summary>
        /// Counts the rows that whereClause selects, then reads the page pageNumber (from 1) of
        /// pageSize rows in the order of sortStatement ("+Name,-PublishStartDate").
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this DbConnection connection, string tableName, string selectClause,
            string whereClause, IDictionary<string, object> values, int pageNumber, int pageSize, string sortStatement)
        {
            var parameters = new DynamicParameters(values);
            var from = $"FROM [{tableName}]" + (string.IsNullOrWhiteSpace(whereClause) ? "" : $" WHERE {whereClause}");
            var orderBy = string.Join(", ", sortStatement.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(item => $"[{item.TrimStart('+', '-').Replace("]", "")}] {(item[0] == '-' ? "DESC" : "ASC")}"));
            var skip = (pageNumber - 1) * pageSize;
            var page = connection is SqliteConnection ? $"LIMIT {pageSize} OFFSET {skip}" : $"OFFSET {skip} ROWS FETCH NEXT {pageSize} ROWS ONLY";

            var total = await connection.ExecuteScalarAsync<int>($"SELECT COUNT(*) {from}", parameters);
            var content = await connection.QueryAsync<T>($"SELECT {selectClause} {from} ORDER BY {orderBy} {page}", parameters);
            return new Pagination<T> { Content = content.ToList(), TotalPages = (total + pageSize - 1) / pageSize };
        }
    }
}

namespace GALREVAN.Framework.Hangfire
{
    /// <summary>
    /// Marks a job method that must not be queued again while an identical job waits. It holds no
    /// logic of its own here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DisableMultipleQueuedItemsFilter : JobFilterAttribute
    {
    }
}

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>An Excel workbook opened from a file, filled through IWorksheet and saved to memory.</summary>
    public class ExcelFileHandler : IDisposable
    {
        private readonly XLWorkbook _workbook;

        public ExcelFileHandler(string path, FileMode mode)
        {
            // ClosedXML reads the source again on save, so it gets a copy and the file is let go.
            var copy = new MemoryStream();
            using (var stream = new FileStream(path, mode, FileAccess.Read))
            {
                stream.CopyTo(copy);
            }
            _workbook = new XLWorkbook(copy);
        }

        public void DefaultConfigureExcel()
        {
            _workbook.Style.Font.FontName = "Times New Roman";
            _workbook.Style.Font.FontSize = 12;
        }

        public IWorksheet GetWorksheet(int index) => new XlsWorksheet(_workbook.Worksheet(index + 1));

        public IStyle CreateStyleTableRowCenter() => new XlsStyle(XLAlignmentHorizontalValues.Center, false);
        public IStyle CreateStyleTableRowRight() => new XlsStyle(XLAlignmentHorizontalValues.Right, false);
        public IStyle CreateStyleTableRowLeft() => new XlsStyle(XLAlignmentHorizontalValues.Left, false);
        public IStyle StyleHeader() => new XlsStyle(XLAlignmentHorizontalValues.Center, true);

        public MemoryStream SaveMemoryStream()
        {
            var stream = new MemoryStream();
            _workbook.SaveAs(stream);
            stream.Position = 0;
            return stream;
        }

        public void Dispose() => _workbook.Dispose();
    }
}
