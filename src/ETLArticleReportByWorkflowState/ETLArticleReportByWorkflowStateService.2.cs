/*
 * Builds per-category article counts by workflow state and exports them as Excel or Word streams,
 * and also exports per-article publish statistics to Excel. The report rows come from the
 * repository's SaveAsync, which both report exports call directly and which a Hangfire job also
 * runs for a single calendar day. The Excel paths copy a template under the web root to a uniquely
 * named working file, fill its first worksheet through ExcelFileHandler, return the result as a
 * MemoryStream and delete the copy. The Word path edits an in-memory clone of a template document
 * instead. In both report formats the query's WorkflowStates list decides which state columns
 * appear, and some columns appear only when every state in their group is requested.
 */
using Hangfire;
using Hangfire.Server;
using Microsoft.AspNetCore.Hosting;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.Hangfire;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState
{
    using GALREVAN.NewsMng.ExtendEntities;
    using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;

    /// <summary>
    /// Keeps no per-call state in fields: every report is built from the arguments and from objects
    /// created inside the method that builds it.
    /// </summary>
    public class ETLArticleReportByWorkflowStateService : IETLArticleReportByWorkflowStateService
    {
        /// <summary>
        /// Repository that serves stored report rows through GetAsync and, through SaveAsync,
        /// produces the rows that both report exports render.
        /// </summary>
        private readonly IETLArticleReportByWorkflowStateRepository _eTLArticleReportRepository;
        private readonly IArticleService _articleService;
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// Its WebRootPath is the base folder of the ExcelTemplate and DocxTemplate directories
        /// that the exports read templates from.
        /// </summary>
        private readonly IWebHostEnvironment _environment;
        /// <summary>
        /// Supplies the per-article rows written by ExportETLArticleStatisticByPublishStartDate.
        /// </summary>
        private readonly IETLArticleStatisticByPublishStartDateService _eTLArticleStatisticByPublishStartDateService;
        /// <summary>
        /// The dependencies arrive by constructor injection and are only stored here; none of them
        /// is called until a method runs.
        /// </summary>
        public ETLArticleReportByWorkflowStateService(
            IETLArticleReportByWorkflowStateRepository eTLArticleReportRepository,
            IArticleService articleService,
            ICategoryService categoryService,
            IWebHostEnvironment environment,
            IETLArticleStatisticByPublishStartDateService eTLArticleStatisticByPublishStartDateService)
        {
            _eTLArticleReportRepository = eTLArticleReportRepository;
            _articleService = articleService;
            _categoryService = categoryService;
            _environment = environment;
            _eTLArticleStatisticByPublishStartDateService = eTLArticleStatisticByPublishStartDateService;
        }
        /// <summary>
        /// Passes the request straight to the repository's read. The exports in this class call
        /// SaveAsync instead.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        { 
            var result = await _eTLArticleReportRepository.GetAsync(applicationId, queryModel);
            return result;
        }

        /// <summary>
        /// Passes the request straight to the repository's SaveAsync. The list it returns is what
        /// both report exports render, and JobSaveAsync enqueues this method for background runs.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            var result = await _eTLArticleReportRepository.SaveAsync(applicationId, queryModel);
            return result;
        }

        private async Task<List<ArticleResponseModel>> GetAllArticle(Guid applicationId, ArticleQueryModel queryModel, DateTime fromDate, DateTime toDate)
        {
            queryModel.PageSize = 999;
            queryModel.CurrentPage = 1;
            List<ArticleResponseModel> result = new List<ArticleResponseModel>();
            var article1 = await _articleService.ListAllAsync(applicationId, queryModel);
            result.AddRange(article1);
            return result;
        }

        /// <summary>
        /// Returns as soon as the job is enqueued. Hangfire serializes the SaveAsync call and its
        /// arguments and runs it later on a worker, so exceptions from the save surface in that
        /// job, not in this method.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public void JobSaveAsync(Guid applicationId, DateTime date)
        {
            // Both bounds are date.Date, so the time part is dropped and the job covers exactly
            // one calendar day; for example, a value of 14:30 on some day becomes midnight of that
            // same day for both From and To.
            BackgroundJob.Enqueue(() => SaveAsync(applicationId,
                    new ETLArticleReportByWorkflowStateQueryModel
                    {
                        PublishStartDateFrom = date.Date,
                        PublishStartDateTo = date.Date
                    }));
        }

        /// <summary>
        /// Runs SaveAsync on the mapped query model to get the rows, then has BuildWorksheet fill
        /// the template copy. The model as passed in, not the mapped one, is what BuildWorksheet
        /// reads to choose the state columns.
        /// </summary>
        public async Task<MemoryStream> ExportExcelArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model)
        {
            var webRootPath = _environment.WebRootPath;
            var templateFolder = "ExcelTemplate";

            // The template is never opened directly. A working copy of this export's own is written
            // next to it, filled, streamed out, and removed in the finally block.
            var templateFile = Path.Combine(webRootPath, templateFolder, "ExportArticlesReport.xlsx");
            // The Guid gives each call its own working file, so exports running at the same time
            // never copy over or delete each other's file.
            var virtualFile = Path.Combine(webRootPath, templateFolder, $"Virtual_{Guid.NewGuid()}_ExportArticlesReport.xlsx");
            
            // Declared outside the try so that finally can dispose it. It stays null if anything
            // fails before the working copy is opened, which is why the null-conditional call is
            // used there.
            ExcelFileHandler handler = null;

            try
            {
                ETLArticleReportByWorkflowStateQueryModel queryModel = new ETLArticleReportByWorkflowStateQueryModel();
                queryModel = AutoMapperUtils.AutoMap<ETLArticleReportByWorkflowStateQueryModel, ETLArticleReportByWorkflowStateQueryModel>(model);
                var articleReport = new List<ETLArticleReportByWorkflowState>();
                // The rows are fetched before the template is copied. If this step throws, no
                // working file exists yet, and File.Delete in finally does not throw for a path
                // that is not there.
                articleReport = await SaveAsync(applicationId, queryModel);
                // File.Copy without the overwrite flag throws if the target already exists; the
                // unique name above keeps that from happening between calls.
                File.Copy(templateFile, virtualFile);

                // The handler opens the working copy, so edits never reach
                // ExportArticlesReport.xlsx itself.
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var worksheet = handler.GetWorksheet(0);
                BuildWorksheet(handler, articleReport, model);
                // SaveMemoryStream runs while the handler is still open; finally disposes the
                // handler only after this value has been produced. Task.FromResult just wraps a
                // stream that is already built.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {

                // Rethrows with the same message and keeps the original as InnerException, so
                // callers get a plain Exception whatever step failed.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // Dispose comes before Delete so the handler releases the working copy before the
                // file is removed.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Loads DocxTemplate/ExportArticlesReport.docx, fills a clone of it with one table row per
        /// report item, and returns the clone saved as DOCX. Unlike the Excel exports, nothing is
        /// written to disk.
        /// </summary>
        public async Task<MemoryStream> ExportDocxArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {

            var webRootPath = _environment.WebRootPath;
            var templateFolder = "DocxTemplate";

            var templateFile = Path.Combine(webRootPath, templateFolder, "ExportArticlesReport.docx");
            var virtualFile = Path.Combine(webRootPath, templateFolder, "Virtual_ExportArticlesReport.docx");

            try
            {
                AutoMapperUtils.AutoMap<ETLArticleReportByWorkflowStateQueryModel, ETLArticleReportByWorkflowStateQueryModel>(queryModel);
                var articleReport = new List<ETLArticleReportByWorkflowState>();
                articleReport = await SaveAsync(applicationId, queryModel);
                // The template is opened read/write with FileShare.ReadWrite but is only read. All
                // edits go to the clone made below, and the using blocks close the stream and the
                // skeleton document when the method leaves.
                using (FileStream templateStream = new FileStream(templateFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                using (WordDocument wordDocSkeleton = new WordDocument(templateStream, FormatType.Docx))
                {
                    using WordDocument wordDoc = wordDocSkeleton.Clone();

                    // The report goes into the first table of the first section. Its row 0 is the
                    // header, which gets one appended cell per shown state column, after the
                    // template's existing cells.
                    IWTable table = wordDoc.Sections[0].Tables[0];

                    // Running row number written into cell 0, starting at 1 and rising by one per
                    // report item.
                    int num = 1;
                    // Header cells appended here and value cells filled in the row loop must come
                    // in the same order, because values are placed by position from cell 3 onward.
                    // A null or empty WorkflowStates list selects the fixed set of eight columns
                    // in the else branch.
                    if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                    {
                        var state = queryModel.WorkflowStates;
                        // Contains uses default string equality, so a requested state must match
                        // these titles exactly, including diacritics and case.
                        if(state.Contains("Đã xuất bản"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Đã xuất bản");
                        }

                        if (state.Contains("Đang soạn thảo"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Đang soạn thảo"); 
                        }

                        if (state.Contains("Chờ BTV biên tập"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ BTV biên tập");
                        }

                        if (state.Contains("Chờ TPP TKTS duyệt"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ TPP TKTS duyệt"); 
                        }

                        if (state.Contains("Bị gỡ xuất bản"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Bị gỡ xuất bản");
                        }

                        // Combined columns appear only when every member state is requested. For
                        // example, asking for two of the three return states adds no "Bị Trả lại"
                        // column at all.
                        if (state.Contains("Bị TPP TKTS trả lại cho PV,CTV")
                            && state.Contains("Bị TPP TKTS trả lại cho TPPV")
                            && state.Contains("Bị PTBT,TBT trả lại"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Bị Trả lại");
                        }

                        // The same all-or-nothing rule applies to the two approval states, which
                        // share one column.
                        if (state.Contains("Chờ TBT duyệt")
                            && state.Contains("Chờ PTBT duyệt"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ PTBT, TBT duyệt");
                        }

                        // Both of these states must be present for the "Chờ phân công biên tập"
                        // column to appear.
                        if (state.Contains("Chờ TPP PV duyệt")
                            && state.Contains("Chờ TPP TKTS phân công biên tập"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ phân công biên tập");
                        }
                    }
                    else
                    {
                        // The full layout used when no filter is given. Its order differs from the
                        // filtered order above and matches cells 3 to 10 as they are filled in the
                        // row loop.
                        table.Rows[0].AddCell().AddParagraph().AppendText("Đã xuất bản");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Bị gỡ xuất bản");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Bị Trả lại");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ PTBT, TBT duyệt");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ TPP TKTS duyệt");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ BTV biên tập");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ phân công biên tập");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Đang soạn thảo");
                    }

                    // Each report item becomes one new table row. The code indexes Cells[3] and
                    // beyond on that row, so the added row must already have as many cells as the
                    // header row.
                    foreach (var item in articleReport)
                    {
                        // thêm row
                        var row = table.AddRow();


                        // These four counts are converted up front because they are only shown as
                        // pair sums, in both the filtered and the full layout.
                        Int32 ChoTBTduyet = (int)item.ChoTBTduyet;
                        Int32 ChoPTBTduyet = (int)item.ChoPTBTduyet;
                        Int32 ChoTPPPVduyet = (int)item.ChoTPPPVduyet;
                        Int32 ChoTPPTKTSphanCongBienTap = (int)item.ChoTPPTKTSphanCongBienTap;

                        row.Cells[0].AddParagraph().AppendText((num).ToString());
                        num++;
                        // Cell 2 first receives TotalAmount. When a state filter is given, that
                        // text is replaced further down with the sum of the state cells that are
                        // shown.
                        row.Cells[1].AddParagraph().AppendText(item.CategoryName.ToString());
                        row.Cells[2].AddParagraph().AppendText(item.TotalAmount.ToString());
                        // Every state cell gets width 50. cellNumber points at the next free state
                        // cell and starts after the number, category and total cells.
                        float width = 50;
                        int cellNumber = 3;

                        if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                        {
                            // Adds up exactly the values written into the shown state cells, so
                            // that cell 2 always equals their sum.
                            var amountH = 0;
                            var state = queryModel.WorkflowStates;
                            if (state.Contains("Đã xuất bản"))
                            {
                                // Each included state writes to the current cell, adds its value
                                // to amountH and moves cellNumber on by one, so states that are
                                // left out leave no gap.
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                paragraph.AppendText(item?.DaXuatBan.ToString() ?? "0");
                                cell.Width = width;
                                amountH += (int)item.DaXuatBan;
                                cellNumber++;
                            }

                            if (state.Contains("Đang soạn thảo"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                paragraph.AppendText(item?.DangSoanThao.ToString() ?? "0");
                                cell.Width = width;
                                amountH += (int)item.DangSoanThao;
                                cellNumber++;
                            }

                            if (state.Contains("Chờ BTV biên tập"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                paragraph.AppendText(item?.ChoBTVbienTap.ToString() ?? "0");
                                cell.Width = width;
                                amountH += (int)item.ChoBTVbienTap;
                                cellNumber++;
                            }

                            if (state.Contains("Chờ TPP TKTS duyệt"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                paragraph.AppendText(item?.ChoTPPTKTSduyet.ToString() ?? "0");
                                cell.Width = width;
                                amountH += (int)item.ChoTPPTKTSduyet;
                                cellNumber++;
                            }

                            if (state.Contains("Bị gỡ xuất bản"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                paragraph.AppendText(item?.BiGoXuatBan.ToString() ?? "0");
                                cell.Width = width;
                                amountH += (int)item.BiGoXuatBan;
                                cellNumber++;
                            }

                            // This needs all three return states, mirroring the header check, so
                            // that header and value columns stay aligned.
                            if (state.Contains("Bị TPP TKTS trả lại cho PV,CTV")
                            && state.Contains("Bị TPP TKTS trả lại cho TPPV")
                            && state.Contains("Bị PTBT,TBT trả lại"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                paragraph.AppendText(item?.BiTraLai.ToString() ?? "0");
                                cell.Width = width;
                                amountH += (int)item.BiTraLai;
                                cellNumber++;
                            }

                            if (state.Contains("Chờ TBT duyệt")
                                && state.Contains("Chờ PTBT duyệt"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                // The value shown is the sum of both approval counts; for example,
                                // 2 and 3 give 5.
                                paragraph.AppendText((ChoTBTduyet + ChoPTBTduyet).ToString());
                                cell.Width = width;
                                amountH += ChoTBTduyet + ChoPTBTduyet;
                                cellNumber++;
                            }

                            if (state.Contains("Chờ TPP PV duyệt")
                                && state.Contains("Chờ TPP TKTS phân công biên tập"))
                            {
                                var cell = row.Cells[cellNumber];
                                var paragraph = cell.AddParagraph();
                                // Like the approval column, this shows a pair sum: 4 and 1 give 5.
                                paragraph.AppendText((ChoTPPPVduyet + ChoTPPTKTSphanCongBienTap).ToString());
                                cell.Width = width;
                                amountH += ChoTPPPVduyet + ChoTPPTKTSphanCongBienTap;
                                cellNumber++;
                            }

                            // Replaces the text of cell 2's last paragraph with amountH. For
                            // example, a filter on "Đã xuất bản" and "Đang soạn thảo" with counts
                            // 5 and 3 shows 8, whatever TotalAmount was.
                            row.Cells[2].LastParagraph.Text = amountH.ToString();
                        }
                        else
                        {
                            // Unfiltered row: cells 3 to 10 follow the header order of the else
                            // branch above, and cell 2 keeps TotalAmount.
                            row.Cells[3].AddParagraph().AppendText(item?.DaXuatBan.ToString() ?? "0");
                            row.Cells[3].Width = width;

                            row.Cells[4].AddParagraph().AppendText(item?.BiGoXuatBan.ToString() ?? "0");
                            row.Cells[4].Width = width;

                            row.Cells[5].AddParagraph().AppendText(item?.BiTraLai.ToString() ?? "0");
                            row.Cells[5].Width = width;


                            row.Cells[6].AddParagraph().AppendText((ChoTBTduyet + ChoPTBTduyet).ToString());
                            row.Cells[6].Width = width;

                            row.Cells[7].AddParagraph().AppendText(item?.ChoTPPTKTSduyet.ToString() ?? "0");
                            row.Cells[7].Width = width;

                            row.Cells[8].AddParagraph().AppendText(item?.ChoBTVbienTap.ToString() ?? "0");
                            row.Cells[8].Width = width;

                            row.Cells[9].AddParagraph().AppendText((ChoTPPPVduyet + ChoTPPTKTSphanCongBienTap).ToString());
                            row.Cells[9].Width = width;

                            row.Cells[10].AddParagraph().AppendText(item?.DangSoanThao.ToString() ?? "0");
                            row.Cells[10].Width = width;

                        }

                    }

                    // The stream is returned open, so the caller owns and disposes it. Rewinding
                    // to 0 lets the caller read it from the start.
                    MemoryStream doc = new MemoryStream();
                    wordDoc.Save(doc, FormatType.Docx);
                    doc.Position = 0;
                    return doc;
                }
            }
            catch (Exception ex)
            {
                // Same rewrap as the Excel export: the message is kept and the original exception
                // becomes InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the report into worksheet 0 from row 2 down, one row per item. Row 1 is the
        /// header: it is styled here and gets its state titles while the data rows are written.
        /// </summary>
        private void BuildWorksheet(ExcelFileHandler handler,
            List<ETLArticleReportByWorkflowState> articlesReport, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            var worksheet = handler.GetWorksheet(0);
            var styleCenter = handler.CreateStyleTableRowCenter();
            var styleRight = handler.CreateStyleTableRowRight();
            var styleLeft = handler.CreateStyleTableRowLeft();
            var styleHader = handler.StyleHeader();
            int rowIndex = 1;
            // Makes styleHader the default style of row 1.
            worksheet.SetDefaultRowStyle(rowIndex, styleHader);

            int currentRow = 2;
            // articlesReport?.Count makes the condition false for a null list, so a null report
            // writes no rows, just like an empty one. In either case no state titles are written
            // to row 1.
            for (int i = 0 ; i < articlesReport?.Count; i++ ) {

                // These four counts are converted once per item because they appear only as pair
                // sums in columns of their own.
                Int32 ChoTBTduyet = (int)articlesReport[i].ChoTBTduyet;
                Int32 ChoPTBTduyet = (int)articlesReport[i].ChoPTBTduyet;
                Int32 ChoTPPPVduyet = (int)articlesReport[i].ChoTPPPVduyet;
                Int32 ChoTPPTKTSphanCongBienTap = (int)articlesReport[i].ChoTPPTKTSphanCongBienTap;

                // Column A numbers the rows from 1. Column C starts as TotalAmount and may be
                // overwritten below.
                worksheet.Range[$"A{currentRow}"].Number = i+1;
                worksheet.Range[$"A{currentRow}"].CellStyle = styleCenter;
                worksheet.Range[$"B{currentRow}"].Text = articlesReport[i].CategoryName;
                worksheet.Range[$"B{currentRow}"].CellStyle = styleLeft;
                worksheet.Range[$"C{currentRow}"].Number = (int)articlesReport[i].TotalAmount;
                worksheet.Range[$"C{currentRow}"].CellStyle = styleCenter;
                int cellChar;
                // 68 is the character code of 'D', so the first shown state lands in column D and
                // each further shown state moves one letter right. Casting the code to char
                // produces single-letter column names.
                int cellNumber = 68;

                if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                {
                    // Same all-or-nothing grouping and the same order as the Word export, with the
                    // sum of the shown columns collected for column C.
                    var amountH = 0;
                    var state = queryModel.WorkflowStates;
                    if (state.Contains("Đã xuất bản"))
                    {
                        cellChar = cellNumber;
                        // The title is written again for every data row. It is the same text each
                        // time, so only the first pass actually changes row 1.
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Đã xuất bản";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = (int)articlesReport[i].DaXuatBan;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += (int)articlesReport[i].DaXuatBan;
                        // Blanks the header cell just to the right of this column. The next shown
                        // state overwrites it with its own title, so in effect only the cell after
                        // the last shown column is left blank.
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    if (state.Contains("Đang soạn thảo"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Đang soạn thảo";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = (int)articlesReport[i].DangSoanThao;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += (int)articlesReport[i].DangSoanThao;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    if (state.Contains("Chờ BTV biên tập"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Chờ BTV biên tập";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = (int)articlesReport[i].ChoBTVbienTap;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += (int)articlesReport[i].ChoBTVbienTap;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    if (state.Contains("Chờ TPP TKTS duyệt"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Chờ TPP TKTS duyệt";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = (int)articlesReport[i].ChoTPPTKTSduyet;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += (int)articlesReport[i].ChoTPPTKTSduyet;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    if (state.Contains("Bị gỡ xuất bản"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Bị gỡ xuất bản";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = (int)articlesReport[i].BiGoXuatBan;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += (int)articlesReport[i].BiGoXuatBan;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    // All three return states must be requested before the single "Bị Trả lại"
                    // column is added.
                    if (state.Contains("Bị TPP TKTS trả lại cho PV,CTV")
                    && state.Contains("Bị TPP TKTS trả lại cho TPPV")
                    && state.Contains("Bị PTBT,TBT trả lại"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Bị Trả lại";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = (int)articlesReport[i].BiTraLai;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += (int)articlesReport[i].BiTraLai;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    // Both approval states must be requested; the column holds their sum.
                    if (state.Contains("Chờ TBT duyệt")
                                && state.Contains("Chờ PTBT duyệt"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Chờ PTBT, TBT duyệt";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = ChoTBTduyet + ChoPTBTduyet;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += ChoTBTduyet + ChoPTBTduyet;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }

                    // Both states must be requested; the column holds ChoTPPPVduyet plus
                    // ChoTPPTKTSphanCongBienTap.
                    if (state.Contains("Chờ TPP PV duyệt")
                                && state.Contains("Chờ TPP TKTS phân công biên tập"))
                    {
                        cellChar = cellNumber;
                        worksheet.Range[$"{(char)cellChar}{1}"].Text = "Chờ phân công biên tập";
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].Number = ChoTPPPVduyet + ChoTPPTKTSphanCongBienTap;
                        worksheet.Range[$"{(char)cellChar}{currentRow}"].CellStyle = styleCenter;
                        amountH += ChoTPPPVduyet + ChoTPPTKTSphanCongBienTap;
                        worksheet.Range[$"{(char)(cellNumber + 1)}{1}"].Text = "";
                        cellNumber++;
                    }
                    // Column C becomes the sum of the shown state columns. For example, filtering
                    // on "Bị gỡ xuất bản" alone with a count of 2 shows 2 in C.
                    worksheet.Range[$"C{currentRow}"].Number = amountH;
                    worksheet.Range[$"C{currentRow}"].CellStyle = styleCenter;
                }
                else
                {
                    // Unfiltered: column C keeps TotalAmount, and the fixed columns D to K use the
                    // same order as the Word table's unfiltered header.
                    worksheet.Range[$"C{currentRow}"].Number = (int)articlesReport[i].TotalAmount;
                    worksheet.Range[$"C{currentRow}"].CellStyle = styleCenter;

                    worksheet.Range[$"D{1}"].Text = "Đã xuất bản";
                    worksheet.Range[$"D{currentRow}"].Number = (int)articlesReport[i].DaXuatBan;
                    worksheet.Range[$"D{currentRow}"].CellStyle = styleCenter;

                    worksheet.Range[$"E{1}"].Text = "Bị gỡ xuất bản";
                    worksheet.Range[$"E{currentRow}"].Number = (int)articlesReport[i].BiGoXuatBan;
                    worksheet.Range[$"E{currentRow}"].CellStyle = styleCenter;

                    worksheet.Range[$"F{1}"].Text = "Bị Trả lại";
                    worksheet.Range[$"F{currentRow}"].Number = (int)articlesReport[i].BiTraLai;
                    worksheet.Range[$"F{currentRow}"].CellStyle = styleCenter;


                    // Column G, like column J below, holds a pair sum rather than a single stored
                    // count.
                    worksheet.Range[$"G{1}"].Text = "Chờ PTBT, TBT duyệt";
                    worksheet.Range[$"G{currentRow}"].Number = ChoTBTduyet + ChoPTBTduyet;
                    worksheet.Range[$"G{currentRow}"].CellStyle = styleCenter;


                    worksheet.Range[$"H{1}"].Text = "Chờ TPP TKTS duyệt";
                    worksheet.Range[$"H{currentRow}"].Number = (int)articlesReport[i].ChoTPPTKTSduyet;
                    worksheet.Range[$"H{currentRow}"].CellStyle = styleCenter;

                    worksheet.Range[$"I{1}"].Text = "Chờ BTV biên tập";
                    worksheet.Range[$"I{currentRow}"].Number = (int)articlesReport[i].ChoBTVbienTap;
                    worksheet.Range[$"I{currentRow}"].CellStyle = styleCenter;

                    worksheet.Range[$"J{1}"].Text = "Chờ phân công biên tập";
                    worksheet.Range[$"J{currentRow}"].Number = ChoTPPPVduyet + ChoTPPTKTSphanCongBienTap;
                    worksheet.Range[$"J{currentRow}"].CellStyle = styleCenter;

                    worksheet.Range[$"K{1}"].Text = "Đang soạn thảo";
                    worksheet.Range[$"K{currentRow}"].Number = (int)articlesReport[i].DangSoanThao;
                    worksheet.Range[$"K{currentRow}"].CellStyle = styleCenter;
                }

                // Moves on by one row per item; unlike the statistics export, an item never takes
                // more than one row here.
                currentRow++;
            }
        }
        private void CheckQueryWorkflowStates(List<string> workflowStates)
        {
            foreach (var item in workflowStates)
            {
            }
        }

        /// <summary>
        /// Sets the query to page 1 with a page size of 9999, fetches the rows from the statistics
        /// service, fills a uniquely named copy of ExportETLArticleStatisticByPublishStartDate.xlsx
        /// and returns it as a stream. The working copy is cleaned up the same way as in
        /// ExportExcelArticlesReport.
        /// </summary>
        public async Task<MemoryStream> ExportETLArticleStatisticByPublishStartDate(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            var webRootPath = _environment.WebRootPath;
            var templateFolder = "ExcelTemplate";

            var templateFile = Path.Combine(webRootPath, templateFolder, "ExportETLArticleStatisticByPublishStartDate.xlsx");
            // The Guid keeps concurrent exports from sharing a working file and makes File.Copy
            // below find the target free.
            var virtualFile = Path.Combine(webRootPath, templateFolder, $"Virtual_{Guid.NewGuid()}_ExportETLArticleStatisticByPublishStartDate.xlsx");

            // Declared outside the try so that finally can dispose it; it stays null if the copy
            // or the open fails.
            ExcelFileHandler handler = null;

            try
            {
                // These assignments change the caller's queryModel object as well, since it is
                // modified in place before the fetch.
                queryModel.PageSize = 9999;
                queryModel.CurrentPage = 1;

                var articlesReport = await _eTLArticleStatisticByPublishStartDateService.GetAllAsync(
                                            applicationId,
                                            queryModel);
                // The copy is made only after the fetch has succeeded; File.Delete in finally
                // tolerates the copy not existing.
                File.Copy(templateFile, virtualFile);

                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var worksheet = handler.GetWorksheet(0);
                // The result's Content holds the rows; ToList materialises them before the
                // worksheet is built.
                BuildWorksheetETLArticleStatisticByPublishStartDate(handler, articlesReport.Content.ToList());
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {

                // Rethrows with the same message and the original exception as InnerException.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before its working copy is deleted.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Data starts at row 3 beneath a two-row template header. Each article takes one row per
        /// author, and at least one.
        /// </summary>
        private void BuildWorksheetETLArticleStatisticByPublishStartDate(ExcelFileHandler handler,
            List<ETLArticleStatisticByPublishStartDate> articleStatistics)
        {
            // Of the styles created here, styleCenter is used for the number column, styleLeft for
            // text and styleRight for the date and page views.
            var worksheet = handler.GetWorksheet(0);
            var styleCenter = handler.CreateStyleTableRowCenter();
            var styleRight = handler.CreateStyleTableRowRight();
            var styleLeft = handler.CreateStyleTableRowLeft();
            int currentRow = 3;
            int num = 1;
            foreach (var item in articleStatistics)
            {
                // The number is a running article count. An article with two authors fills rows 3
                // and 4, and the next article is numbered 2.
                worksheet.Range[$"A{currentRow}"].Number = num++;
                worksheet.Range[$"A{currentRow}"].CellStyle = styleCenter;

                worksheet.Range[$"B{currentRow}"].Text = item.Name;
                worksheet.Range[$"B{currentRow}"].CellStyle = styleLeft;

                worksheet.Range[$"C{currentRow}"].Text = item.Uri;
                worksheet.Range[$"C{currentRow}"].CellStyle = styleLeft;

                worksheet.Range[$"D{currentRow}"].Text = item.MainCategoryName;
                worksheet.Range[$"D{currentRow}"].CellStyle = styleLeft;

                worksheet.Range[$"E{currentRow}"].Text = item.StorylineName;
                worksheet.Range[$"E{currentRow}"].CellStyle = styleLeft;

                var currentRowTmp = currentRow;
                foreach (var author in item.Authors)
                {
                    // Each author's name and pseudonym go on consecutive rows, starting at the
                    // article's first row.
                    worksheet.Range[$"F{currentRow}"].Text = author.AuthorName;
                    worksheet.Range[$"F{currentRow}"].CellStyle = styleLeft;

                    worksheet.Range[$"G{currentRow}"].Text = author.AuthorPseudonym;
                    worksheet.Range[$"G{currentRow}"].CellStyle = styleLeft;

                    currentRow++;
                }
                // An article without authors still takes its own row.
                currentRow = Math.Max(currentRow, currentRowTmp + 1);

                // A missing publish date leaves the cell empty; otherwise it is formatted as a
                // two-digit day and month and a four-digit year.
                worksheet.Range[$"H{currentRowTmp}"].Text = item?.PublishStartDate?.ToString("dd/MM/yyyy") ?? string.Empty;
                worksheet.Range[$"H{currentRowTmp}"].CellStyle = styleRight;

                // The workflow state is copied as text, unlike the report exports, which turn
                // states into column headers.
                worksheet.Range[$"I{currentRowTmp}"].Text = item.WorkflowState;
                worksheet.Range[$"I{currentRowTmp}"].CellStyle = styleLeft;

                // Missing page views are written as 0, so the column always holds a number.
                worksheet.Range[$"K{currentRowTmp}"].Number = item.PageViews.HasValue ? item.PageViews.Value : 0;
                worksheet.Range[$"K{currentRowTmp}"].CellStyle = styleRight;
            }
        }
    }
}
