/*
 * Builds per-category article counts by workflow state and turns them into Excel or Word reports.
 * Query and save calls pass straight to the injected repository, and a Hangfire job enqueues
 * SaveAsync for a single calendar day. Both exports get their rows through SaveAsync and then fill
 * a template found under the web root. The Excel path copies the template to a uniquely named
 * file, opens it with ExcelFileHandler and lets BuildWorksheet write the rows. The Word path
 * clones the loaded template and fills its first table in memory. In both, a non-empty
 * WorkflowStates list on the query picks which state columns appear and replaces the row total
 * with the sum of those columns; three of the columns only appear when every one of their
 * component states is listed.
 */
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Hangfire;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.Business.Models.Articles;
using GALREVAN.NewsMng.ExtendBusiness.Models.ETLArticleReport;
using GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity;
using GALREVAN.Framework.Entities;
using Task = System.Threading.Tasks.Task;
using IStyle = Syncfusion.XlsIO.IStyle;
using System.Linq;
using GALREVAN.Framework.Constants;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatistic
{
    /// <summary>
    /// Keeps no mutable state beyond the dependencies set once in the constructor; every report
    /// call gets its data from the repository and builds its output in locals.
    /// </summary>
    public class ETLArticleReportByWorkflowStateService : IETLArticleReportByWorkflowStateService
    {
        /// <summary>
        /// Source of the report rows: GetAsync and SaveAsync forward to it, and both export methods
        /// read their rows through SaveAsync.
        /// </summary>
        private readonly IETLArticleReportByWorkflowStateRepository _eTLArticleReportRepository;
        /// <summary>
        /// Used only by GetAllArticle to list articles.
        /// </summary>
        private readonly IArticleService _articleService;
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// Supplies WebRootPath, the folder under which the ExcelTemplate and DocxTemplate
        /// directories are looked up.
        /// </summary>
        private readonly IWebHostEnvironment _environment;
        /// <summary>
        /// Only stores the injected dependencies and validates none of them, so a null dependency
        /// fails on first use rather than here.
        /// </summary>
        public ETLArticleReportByWorkflowStateService(IETLArticleReportByWorkflowStateRepository eTLArticleReportRepository,
            IArticleService articleService, ICategoryService categoryService, IWebHostEnvironment environment
            )
        {
            _eTLArticleReportRepository = eTLArticleReportRepository;
            _articleService = articleService;
            _categoryService = categoryService;
            _environment = environment;
        }

        /// <summary>
        /// Returns the repository's rows for the query unchanged; none of the column or total logic
        /// of the export methods applies here.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            return await _eTLArticleReportRepository.GetAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Forwards to the repository's SaveAsync and returns its rows; the exports and the
        /// Hangfire job all go through this method, so its result is what ends up in the reports.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            return await _eTLArticleReportRepository.SaveAsync(applicationId, queryModel);
        }
        /// <summary>
        /// Overwrites the paging fields on the passed query model itself, so the caller's object
        /// keeps PageSize 999 and CurrentPage 1 after the call; fromDate and toDate are not read.
        /// </summary>
        private async Task<List<ArticleResponseModel>> GetAllArticle(Guid applicationId, ArticleQueryModel queryModel, DateTime fromDate, DateTime toDate)
        {
            queryModel.PageSize = 999;
            queryModel.CurrentPage = 1;
            var listArticles = new List<ArticleResponseModel>();
            // A single ListAllAsync call with the paging just set; its results are copied into a
            // new list object that is returned.
            var resArticles = await this._articleService.ListAllAsync(applicationId, queryModel);
            listArticles.AddRange(resArticles);
            return listArticles;
        }
        /// <summary>
        /// The job method only schedules work: Hangfire serializes the SaveAsync call and its
        /// arguments and runs it later on a worker, so this returns before any counts are saved.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public void JobSaveAsync(Guid applicationId, DateTime date)
        {
            // date.Date drops the time of day, and using it for both bounds limits the run to one
            // calendar day; a value at 14:30 gives both bounds at 00:00 of that same day.
            BackgroundJob.Enqueue(() => SaveAsync(applicationId, new ETLArticleReportByWorkflowStateQueryModel() { PublishStartDateFrom = date.Date, PublishStartDateTo = date.Date }));
        }
        /// <summary>
        /// Writes the rows from SaveAsync into a per-call copy of the Excel template, returns the
        /// saved workbook and removes the copy before returning, whether the export succeeds or
        /// throws.
        /// </summary>
        public async Task<MemoryStream> ExportExcelArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model)
        {
            string webRootPath = _environment.WebRootPath;
            string folder = "ExcelTemplate";
            string pathTemplate = Path.Combine(webRootPath, folder, "ExportArticlesReport.xlsx");
            // A new Guid in the file name keeps parallel exports from copying onto the same path,
            // which matters because File.Copy without overwrite throws when the target already
            // exists.
            string newPath = Path.Combine(webRootPath, folder, $"Virtual_{Guid.NewGuid()}_ExportArticlesReport.xlsx");
            // Declared outside the try so the finally block can dispose it even when an exception
            // is thrown after it has been created.
            ExcelFileHandler handler = null;
            try
            {
                ETLArticleReportByWorkflowStateQueryModel queryModel = new ETLArticleReportByWorkflowStateQueryModel();
                // SaveAsync receives the AutoMap result, while BuildWorksheet below reads
                // WorkflowStates from the original model.
                queryModel = model.AutoMap<ETLArticleReportByWorkflowStateQueryModel, ETLArticleReportByWorkflowStateQueryModel>();
           
                var res = new List<ETLArticleReportByWorkflowState>();
                // Rows are loaded before the template is copied, so a failing query leaves no file
                // behind, and File.Delete in finally does not throw when the file was never
                // created.
                res = await SaveAsync(applicationId, queryModel);
                File.Copy(pathTemplate, newPath);
                // The handler opens the copy, never the template path, so the template file itself
                // is not written by this method.
                handler = new ExcelFileHandler(newPath, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet worksheet = handler.GetWorksheet(0);
                // Passes the caller's original model, so the column choice follows the
                // WorkflowStates that came in.
                BuildWorksheet(handler, res,model);
                // The return value is computed before the finally block runs, so the workbook is
                // saved to the stream while the handler is still open and the copy still exists.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception with the same message, keeping the original as
                // InnerException so its type and stack trace stay reachable.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before File.Delete, so the file is released by the
                // handler first.
                if (handler != null)
                    handler.Dispose();
                File.Delete(newPath);
            }
        }
        /// <summary>
        /// Builds the Word report in memory: the template is loaded from disk and cloned, and the
        /// clone's first table is filled; no output file is written.
        /// </summary>
        public async Task<MemoryStream> ExportDocxArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            string webRootPath = _environment.WebRootPath;
            string folder = "DocxTemplate";
            string pathTemplate = Path.Combine(webRootPath, folder, "ExportArticlesReport.docx");
            string newPath = Path.Combine(webRootPath, folder, "Virtual_ExportArticlesReport.docx");
            ETLArticleReportByWorkflowStateQueryModel queryModels = new ETLArticleReportByWorkflowStateQueryModel();
            queryModels = queryModel.AutoMap<ETLArticleReportByWorkflowStateQueryModel, ETLArticleReportByWorkflowStateQueryModel>();
            var res = new List<ETLArticleReportByWorkflowState>();
            // The rows come from SaveAsync called with the caller's model directly.
            res = await SaveAsync(applicationId, queryModel);
            // FileShare.ReadWrite lets other openers of the same template read or write it at the
            // same time; both using blocks close the stream and document when the method returns.
            using (var templateStream = new FileStream(pathTemplate, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            using (WordDocument templateDocument = new WordDocument(templateStream, Syncfusion.DocIO.FormatType.Docx))
            {
                // Edits go to a clone, so the loaded template object stays unchanged; the clone is
                // disposed at the end of the enclosing block, after it has been saved to the
                // stream.
                using var cloneDoc = templateDocument.Clone();
                // Requires the template's first section to hold at least one table; its first row
                // is the header, and data rows are appended after the existing rows.
                var dataTable = ((IWSection)cloneDoc.Sections[0]).Tables[0];
                // Running number written to the first cell of each data row, starting at 1.
                var stt = 1;
                IWTableRow headerRow = dataTable.Rows[0];

                // With a non-empty WorkflowStates list only the listed states get header columns;
                // with null or empty, all eight are added in a fixed order. The order of these
                // checks must match the order of the data-cell checks in the loop, or values land
                // under the wrong headings.
                if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                {
                    var workflowStates = queryModel.WorkflowStates;

                    if (workflowStates.Contains("Đã xuất bản"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Đã xuất bản");

                    }
                    if (workflowStates.Contains("Đang soạn thảo"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Đang soạn thảo");
                      
                    }
                    if (workflowStates.Contains("Chờ BTV biên tập"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Chờ BTV biên tập");
                       
                    }
                    if (workflowStates.Contains("Chờ TPP TKTS duyệt"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Chờ TPP TKTS duyệt");
                       
                    }
                    if (workflowStates.Contains("Bị gỡ xuất bản"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Bị gỡ xuất bản");

                    }
                    // The 'Bị Trả lại' column needs all three return states in the list; with only
                    // one or two of them no column is added and their counts stay out of the
                    // total.
                    if (workflowStates.Contains("Bị TPP TKTS trả lại cho PV,CTV") && workflowStates.Contains("Bị TPP TKTS trả lại cho TPPV") && workflowStates.Contains("Bị PTBT,TBT trả lại"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Bị Trả lại");

                    }
                    // Both approval states must be listed before the combined column is added; its
                    // cells show the sum of the two counts.
                    if (workflowStates.Contains("Chờ TBT duyệt") && workflowStates.Contains("Chờ PTBT duyệt"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Chờ PTBT, TBT duyệt");

                    }
                    if (workflowStates.Contains("Chờ TPP PV duyệt") && workflowStates.Contains("Chờ TPP TKTS phân công biên tập"))
                    {
                        headerRow.AddCell().AddParagraph().AppendText("Chờ phân công biên tập");
                    }
                }
                else
                {
                    // This unfiltered order differs from the filtered one and matches the fixed
                    // cell indexes 3 to 10 used in the loop: 'Đã xuất bản' at 3 through 'Đang soạn
                    // thảo' at 10.
                    headerRow.AddCell().AddParagraph().AppendText("Đã xuất bản");
                    headerRow.AddCell().AddParagraph().AppendText("Bị gỡ xuất bản");
                    headerRow.AddCell().AddParagraph().AppendText("Bị Trả lại");
                    headerRow.AddCell().AddParagraph().AppendText("Chờ PTBT, TBT duyệt");
                    headerRow.AddCell().AddParagraph().AppendText("Chờ TPP TKTS duyệt");
                    headerRow.AddCell().AddParagraph().AppendText("Chờ BTV biên tập");
                    headerRow.AddCell().AddParagraph().AppendText("Chờ phân công biên tập");
                    headerRow.AddCell().AddParagraph().AppendText("Đang soạn thảo");
                }

                foreach (var item in res)
                {

                    // Data cells are addressed by index from 3 onward rather than added, so each
                    // new row has to offer a cell for every header column added above.
                    var newRow = dataTable.AddRow();
                    // The four partial counts are cast up front because the combined columns show
                    // sums of two of them, e.g. 3 for 'Chờ TBT duyệt' plus 2 for 'Chờ PTBT duyệt'
                    // gives 5.
                    int choTBT = (int)item.ChoTBTduyet;
                    int choPTBT = (int)item.ChoPTBTduyet;
                    int choTPP = (int)item.ChoTPPPVduyet;
                    int choTPPTK = (int)item.ChoTPPTKTSphanCongBienTap;
                    newRow.Cells[0].AddParagraph().AppendText(stt.ToString());
                    stt++;
                    newRow.Cells[1].AddParagraph().AppendText((item.CategoryName).ToString());
                    // Holds TotalAmount for now; in the filtered branch it is replaced at the end
                    // by the sum of the chosen columns.
                    newRow.Cells[2].AddParagraph().AppendText((item.TotalAmount).ToString());
                    // Each state cell written below gets this width in points.
                    float cellWidth = 50f;
                    int cellIndex = 3;



                    if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                    {
                        // Running sum of only the values written to this row, so the total cell
                        // agrees with the visible state columns rather than with TotalAmount.
                        int total = 0;

                        var workflowStates = queryModel.WorkflowStates;
                        // cellIndex advances only when a column is written, keeping each value
                        // under the header added by the matching check above.
                        if (workflowStates.Contains("Đã xuất bản"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            var paragraph = newCell.AddParagraph();
                            paragraph.AppendText(item?.DaXuatBan.ToString() ?? "0");
                            newCell.Width = cellWidth;
                            total += (int)item.DaXuatBan;
                            cellIndex++;
                        }
                        if (workflowStates.Contains("Đang soạn thảo"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            var paragraph = newCell.AddParagraph();
                            paragraph.AppendText(item?.DangSoanThao.ToString() ??"0");
                            newCell.Width = cellWidth;
                            total += (int)item.DangSoanThao;
                            cellIndex++;
                        }
                        if (workflowStates.Contains("Chờ BTV biên tập"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            var paragraph = newCell.AddParagraph();
                            paragraph.AppendText(item?.ChoBTVbienTap.ToString()??"0");
                            newCell.Width = cellWidth;
                            total += (int)item.ChoBTVbienTap;
                            cellIndex++;
                        }
                        if (workflowStates.Contains("Chờ TPP TKTS duyệt"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            var paragraph = newCell.AddParagraph();
                            paragraph.AppendText(item?.ChoTPPTKTSduyet.ToString() ??"0" );
                            newCell.Width = cellWidth;
                            total += (int)item.ChoTPPTKTSduyet;
                            cellIndex++;
                        }
                        if (workflowStates.Contains("Bị gỡ xuất bản"))
                        {

                            var newCell = newRow.Cells[cellIndex];
                            var paragraph = newCell.AddParagraph();
                            paragraph.AppendText(item?.BiGoXuatBan.ToString()??"0");
                            newCell.Width = cellWidth;
                            total += (int)item.BiGoXuatBan;
                            cellIndex++;
                        }
                        // Same three-way condition as the header check, so the value and its 'Bị
                        // Trả lại' heading appear together or not at all.
                        if (workflowStates.Contains("Bị TPP TKTS trả lại cho PV,CTV") && workflowStates.Contains("Bị TPP TKTS trả lại cho TPPV") && workflowStates.Contains("Bị PTBT,TBT trả lại"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            var paragraph = newCell.AddParagraph();
                            paragraph.AppendText(item?.BiTraLai.ToString() ?? "0");
                            newCell.Width = cellWidth;
                            total += (int)item.BiTraLai;
                            cellIndex++;
                        }

                        if (workflowStates.Contains("Chờ TBT duyệt") && workflowStates.Contains("Chờ PTBT duyệt"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            // Shows the two approval counts as one number under the single 'Chờ
                            // PTBT, TBT duyệt' heading.
                            newCell.AddParagraph().AppendText((choTBT + choPTBT).ToString());
                            newCell.Width = cellWidth;
                            total += choTBT + choPTBT;
                            cellIndex++;
                        }
                        if (workflowStates.Contains("Chờ TPP PV duyệt") && workflowStates.Contains("Chờ TPP TKTS phân công biên tập"))
                        {
                            var newCell = newRow.Cells[cellIndex];
                            newCell.AddParagraph().AppendText((choTPP+ choTPPTK).ToString());
                            newCell.Width = cellWidth;
                            total += choTPP + choTPPTK;
                            cellIndex++;
                        }
                        // Replaces the text of the total cell's last paragraph, the one written
                        // with TotalAmount earlier; selecting only 'Đã xuất bản' and 'Bị gỡ xuất
                        // bản' with counts 5 and 2 shows 7 here even when TotalAmount is larger.
                        newRow.Cells[2].LastParagraph.Text = total.ToString();
                    }
                    else
                    {
                        // Fixed indexes 3 to 10 follow the unfiltered header order; the total cell
                        // keeps TotalAmount in this branch.
                        var newCell = newRow.Cells[3];
                        var paragraph = newCell.AddParagraph();
                        paragraph.AppendText(item?.DaXuatBan.ToString() ?? "0");
                        newCell.Width = cellWidth;

                        var newCell1 = newRow.Cells[4];
                        var paragraph1 = newCell1.AddParagraph();
                        paragraph1.AppendText(item?.BiGoXuatBan.ToString() ?? "0");
                        newCell1.Width = cellWidth;

                        var newCell2 = newRow.Cells[5];
                        var paragraph2 = newCell2.AddParagraph();
                        paragraph2.AppendText(item?.BiTraLai.ToString() ?? "0");
                        newCell2.Width = cellWidth;

                        var newCell3 = newRow.Cells[6];
                        newCell3.AddParagraph().AppendText((choTBT + choPTBT).ToString());
                        newCell3.Width = cellWidth;

                        var newCell4 = newRow.Cells[7];
                        var paragraph4 = newCell4.AddParagraph();
                        paragraph4.AppendText(item?.ChoTPPTKTSduyet.ToString()??"0");
                        newCell4.Width = cellWidth;

                        var newCell5 = newRow.Cells[8];
                        var paragraph5 = newCell5.AddParagraph();
                        paragraph5.AppendText(item?.ChoBTVbienTap.ToString() ?? "0");
                        newCell5.Width = cellWidth;

                        var newCell6 = newRow.Cells[9];
                        newCell6.AddParagraph().AppendText((choTPP + choTPPTK).ToString());
                        newCell6.Width = cellWidth;

                        var newCell7 = newRow.Cells[10];
                        var paragraph7 = newCell7.AddParagraph();
                        paragraph7.AppendText(item?.DangSoanThao.ToString() ?? "0");
                        newCell7.Width = cellWidth;
                    }
                }
                // The stream is not disposed here, so the caller owns it; Position is reset to 0
                // so reading starts at the beginning of the saved document.
                MemoryStream memoryStream = new MemoryStream();
                cloneDoc.Save(memoryStream, Syncfusion.DocIO.FormatType.Docx);
                memoryStream.Position = 0;
                return memoryStream;
            }
        }
        /// <summary>
        /// Writes the Excel rows into the first worksheet: row 1 holds headers and data start at
        /// row 2. Columns A to C hold the running number, category name and total, followed by one
        /// column per shown state.
        /// </summary>
        private void BuildWorksheet(ExcelFileHandler handler, List<ETLArticleReportByWorkflowState> articlesReport, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle styleCenter = handler.CreateStyleTableRowCenter();
            IStyle styleRight = handler.CreateStyleTableRowRight();
            IStyle styleLeft = handler.CreateStyleTableRowLeft();
            IStyle headerStyle = handler.StyleHeader();
            var rowIndex = 1;
            // Applies the header style to row 1 before any data is written.
            worksheet.SetDefaultRowStyle(rowIndex, headerStyle);
            // Excel row of the current item; it runs one ahead of the 1-based running number
            // written in column A.
            var xi = 2;
            // With a null list the null-conditional makes the comparison false, so no rows and no
            // header cells are written and row 1 keeps the template's text.
            for (int i = 0; i < articlesReport?.Count; i++)
            {
                int choTBT = (int)articlesReport[i].ChoTBTduyet;
                int choPTBT = (int)articlesReport[i].ChoPTBTduyet;
                int choTPP = (int)articlesReport[i].ChoTPPPVduyet;
                int choTPPTK = (int)articlesReport[i].ChoTPPTKTSphanCongBienTap;

                worksheet.Range[$"A{xi}"].Number = i + 1;
                worksheet.Range[$"A{xi}"].CellStyle = styleCenter;
                worksheet.Range[$"B{xi}"].Text = articlesReport[i].CategoryName;
                worksheet.Range[$"B{xi}"].CellStyle = styleLeft;
                // Set to TotalAmount first; the filtered branch below overwrites it with the sum
                // of the chosen columns.
                worksheet.Range[$"C{xi}"].Number = (int)articlesReport[i].TotalAmount;
                worksheet.Range[$"C{xi}"].CellStyle = styleCenter;

                // Header text in row 1 is written again for every item with the same values, so an
                // empty report is the only case where no state headers get set.
                if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                {

                    var total = 0;

                    var workflowStates = queryModel.WorkflowStates;
                    // 68 is the character code of 'D', so the first chosen state lands in column D
                    // and each further one moves one letter right; with all eight columns chosen D
                    // to K are used, so a single letter always suffices.
                    var columnIndex = 68;
                    if (workflowStates.Contains("Đã xuất bản"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Đã xuất bản";
                        worksheet.Range[$"{colu}{xi}"].Number = (int)articlesReport[i].DaXuatBan;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += (int)articlesReport[i].DaXuatBan;
                        // Blanks the header cell just right of the column written; the next chosen
                        // column overwrites it, so only the header after the last used column
                        // stays cleared. Two chosen states fill D and E and clear F.
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }

                    if (workflowStates.Contains("Đang soạn thảo"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Đang soạn thảo";
                        worksheet.Range[$"{colu}{xi}"].Number = (int)articlesReport[i].DangSoanThao;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += (int)articlesReport[i].DangSoanThao;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }
                    if (workflowStates.Contains("Chờ BTV biên tập"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Chờ BTV biên tập";
                        worksheet.Range[$"{colu}{xi}"].Number = (int)articlesReport[i].ChoBTVbienTap;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += (int)articlesReport[i].ChoBTVbienTap;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }
                    if (workflowStates.Contains("Chờ TPP TKTS duyệt"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Chờ TPP TKTS duyệt";
                        worksheet.Range[$"{colu}{xi}"].Number = (int)articlesReport[i].ChoTPPTKTSduyet;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += (int)articlesReport[i].ChoTPPTKTSduyet;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }
                    if (workflowStates.Contains("Bị gỡ xuất bản"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Bị gỡ xuất bản";
                        worksheet.Range[$"{colu}{xi}"].Number = (int)articlesReport[i].BiGoXuatBan;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += (int)articlesReport[i].BiGoXuatBan;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }
                    // As in the Word report, the 'Bị Trả lại' column needs all three return
                    // states; otherwise BiTraLai is neither shown nor added to the total.
                    if (workflowStates.Contains("Bị TPP TKTS trả lại cho PV,CTV") && workflowStates.Contains("Bị TPP TKTS trả lại cho TPPV") && workflowStates.Contains("Bị PTBT,TBT trả lại"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Bị Trả lại";
                        worksheet.Range[$"{colu}{xi}"].Number = (int)articlesReport[i].BiTraLai;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += (int)articlesReport[i].BiTraLai;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }

                    // The combined approval column appears only when both states are listed and
                    // holds the sum of the two counts.
                    if (workflowStates.Contains("Chờ TBT duyệt") && workflowStates.Contains("Chờ PTBT duyệt"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Chờ PTBT, TBT duyệt";
                        worksheet.Range[$"{colu}{xi}"].Number = choTBT + choPTBT;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += choTBT + choPTBT;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }

                    // 'Chờ phân công biên tập' shows the sum of its two listed states; with only
                    // one of them, neither count reaches the sheet or the total.
                    if (workflowStates.Contains("Chờ TPP PV duyệt") && workflowStates.Contains("Chờ TPP TKTS phân công biên tập"))
                    {
                        var colu = (char)columnIndex;
                        worksheet.Range[$"{colu}{1}"].Text = "Chờ phân công biên tập";
                        worksheet.Range[$"{colu}{xi}"].Number = choTPP+ choTPPTK;
                        worksheet.Range[$"{colu}{xi}"].CellStyle = styleCenter;
                        total += choTPP +choTPPTK;
                        var effu = (char)(columnIndex + 1);
                        worksheet.Range[$"{effu}{1}"].Text = "";
                        columnIndex++;
                    }
                
                    // Overwrites column C with the sum of the shown columns, e.g. D = 5 and E = 2
                    // give 7.
                    worksheet.Range[$"C{xi}"].Number = total;
                    worksheet.Range[$"C{xi}"].CellStyle = styleCenter;
                }
                else
                {
                    // Without a filter all eight columns are written at fixed letters D to K and
                    // column C keeps TotalAmount; the column order here matches the Word report's
                    // unfiltered order.
                    worksheet.Range[$"C{xi}"].Number = (int)articlesReport[i].TotalAmount;
                    worksheet.Range[$"C{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"D{1}"].Text = "Đã xuất bản";
                    worksheet.Range[$"D{xi}"].Number = (int)articlesReport[i].DaXuatBan;
                    worksheet.Range[$"D{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"E{1}"].Text = "Bị gỡ xuất bản";
                    worksheet.Range[$"E{xi}"].Number = (int)articlesReport[i].BiGoXuatBan;
                    worksheet.Range[$"E{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"F{1}"].Text = "Bị Trả lại";
                    worksheet.Range[$"F{xi}"].Number = (int)articlesReport[i].BiTraLai;
                    worksheet.Range[$"F{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"G{1}"].Text = "Chờ PTBT, TBT duyệt";
                    worksheet.Range[$"G{xi}"].Number = choTBT + choPTBT;
                    worksheet.Range[$"G{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"H{1}"].Text = "Chờ TPP TKTS duyệt";
                    worksheet.Range[$"H{xi}"].Number = (int)articlesReport[i].ChoTPPTKTSduyet;
                    worksheet.Range[$"H{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"I{1}"].Text = "Chờ BTV biên tập";
                    worksheet.Range[$"I{xi}"].Number = (int)articlesReport[i].ChoBTVbienTap;
                    worksheet.Range[$"I{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"J{1}"].Text = "Chờ phân công biên tập";
                    worksheet.Range[$"J{xi}"].Number = choTPP+ choTPPTK;
                    worksheet.Range[$"J{xi}"].CellStyle = styleCenter;
                    worksheet.Range[$"K{1}"].Text = "Đang soạn thảo";
                    worksheet.Range[$"K{xi}"].Number = (int)articlesReport[i].DangSoanThao;
                    worksheet.Range[$"K{xi}"].CellStyle = styleCenter;
                }

                // The next item goes one row down.
                xi++;
            }

        }
        private void CheckQueryWorkflowStates(List<string> workflowStates)
        {
            foreach(var item in workflowStates)
            {

            }
        }
    }
}
