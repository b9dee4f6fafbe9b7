/*
 * Builds per-category workflow-state reports as downloadable Excel or Word streams, exports an
 * article statistic list to Excel, and queues a one-day background run of the report save. Both
 * report exports get their rows from SaveAsync, which hands the query to the repository. The Excel
 * path then copies a template to a working file, fills it through BuildWorksheet and deletes the
 * copy. The Word path clones the template document in memory and extends its first table. The
 * selected WorkflowStates decide which state columns appear, always in a fixed order; some columns
 * appear only when every state of a group is selected, and they then show that group's sum.
 */
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Hangfire;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.ExtendBusiness.ETLArticleStatisticByPublishStartDate;
using GALREVAN.NewsMng.ExtendBusiness.Models;
using GALREVAN.NewsMng.ExtendEntities;
using Microsoft.AspNetCore.Hosting;
using Hangfire;
using Syncfusion.XlsIO;
using GALREVAN.NewsMng.ExtendDb;

namespace GALREVAN.NewsMng.ExtendBusiness.ETLArticleReportByWorkflowState
{
    using ETLArticleReportByWorkflowState = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticcsEntity.ETLArticleReportByWorkflowState;
    using ETLArticleStatisticByPublishStartDate = GALREVAN.NewsMng.ExtendEntities.ETLArticleStatisticByPublishStartDate;

    /// <summary>
    /// Holds no mutable fields beyond the injected collaborators, so each call works only from its
    /// arguments, the repository, the services and the template files under the web root.
    /// </summary>
    public class ETLArticleReportByWorkflowStateService : IETLArticleReportByWorkflowStateService
    {
        /// <summary>
        /// Source of the per-category workflow-state rows; GetAsync and SaveAsync pass straight
        /// through to it.
        /// </summary>
        private readonly IETLArticleReportByWorkflowStateRepository _eTLArticleReportRepository;
        private readonly IArticleService _articleService;
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// Its WebRootPath locates the ExcelTemplate and DocxTemplate folders, which hold the
        /// templates and the working copies the Excel exports write.
        /// </summary>
        private readonly IWebHostEnvironment _environment;
        /// <summary>
        /// Supplies the paged article statistics read by
        /// ExportETLArticleStatisticByPublishStartDate.
        /// </summary>
        private readonly IETLArticleStatisticByPublishStartDateService _eTLArticleStatisticByPublishStartDateService;
        /// <summary>
        /// All dependencies arrive through constructor injection and are stored as given, with no
        /// null checks.
        /// </summary>
        public ETLArticleReportByWorkflowStateService(IETLArticleReportByWorkflowStateRepository eTLArticleReportRepository,IArticleService articleService,ICategoryService categoryService, IWebHostEnvironment environment, IETLArticleStatisticByPublishStartDateService eTLArticleStatisticByPublishStartDateService)
        {
            _eTLArticleReportRepository = eTLArticleReportRepository;
            _articleService = articleService;
            _categoryService = categoryService;
            _environment = environment;
            _eTLArticleStatisticByPublishStartDateService = eTLArticleStatisticByPublishStartDateService;
        }

        /// <summary>
        /// Returns the repository's rows unchanged; none of the exports in this class call it.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> GetAsync(Guid applicationId,
           ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
           return await _eTLArticleReportRepository.GetAsync(applicationId, queryModel);
        }
        /// <summary>
        /// Also passes straight to the repository. It is the call the Hangfire job enqueues and the
        /// call both report exports use to get their rows, so whatever the repository does on save
        /// also happens on every report export.
        /// </summary>
        public async Task<List<ETLArticleReportByWorkflowState>> SaveAsync(Guid applicationId,
           ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            return await _eTLArticleReportRepository.SaveAsync(applicationId, queryModel);
        }


    /// <summary>
    /// Reads a single page of at most 999 articles through ListAllAsync. It overwrites PageSize and
    /// CurrentPage on the caller's queryModel, so the caller sees those values changed afterwards,
    /// and matches past the first 999 are not returned.
    /// </summary>
    private async Task<List<ArticleResponseModel>> GetAllArticle(Guid applicationId,ArticleQueryModel queryModel, DateTime fromDate, DateTime toDate)

        {
            queryModel.PageSize = 999;
            queryModel.CurrentPage = 1;
            List<ArticleResponseModel> result = new List<ArticleResponseModel>();
            var listArticle = await _articleService.ListAllAsync(applicationId,queryModel);
            result.AddRange(listArticle);
            return result;
        }

        /// <summary>
        /// Queues SaveAsync rather than running it, so this call returns once Hangfire has stored
        /// the job. Hangfire records the method and its arguments and runs SaveAsync later on an
        /// instance it resolves itself.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public void JobSaveAsync(Guid applicationId, DateTime date)
        {
            // Both bounds take date.Date, so the job covers exactly one day: a time of 14:30
            // becomes 00:00 of the same day for both From and To.
            BackgroundJob.Enqueue(() => SaveAsync(applicationId, new ETLArticleReportByWorkflowStateQueryModel
            {
                PublishStartDateFrom = date.Date,
                PublishStartDateTo = date.Date,
            }));
        }
        /// <summary>
        /// Produces the per-category report as an .xlsx stream. It reads rows through SaveAsync,
        /// fills a copy of the template through BuildWorksheet, and always removes the copy
        /// afterwards.
        /// </summary>
        public async Task<MemoryStream> ExportExcelArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel model)
        {
            string wwwRootPath = _environment.WebRootPath;
            string folderName = "ExcelTemplate";
            string templateFile = Path.Combine(wwwRootPath, folderName, "ExportArticlesReport.xlsx");
            // The working copy sits beside the template under a name of its own, so exports that
            // run at the same time neither collide on it nor delete each other's copy.
            string virtualFile = Path.Combine(wwwRootPath, folderName, $"Virtual_{Guid.NewGuid()}_ExportArticlesReport.xlsx");
            ExcelFileHandler? handler = null;
            try
            {
                // SaveAsync receives a mapped copy, while BuildWorksheet reads WorkflowStates from
                // the caller's model, so the column choice depends only on model.
                ETLArticleReportByWorkflowStateQueryModel queryModel = AutoMapperUtils.AutoMap<ETLArticleReportByWorkflowStateQueryModel, ETLArticleReportByWorkflowStateQueryModel>(model);
                List<ETLArticleReportByWorkflowState> articlesReport = await this.SaveAsync(applicationId, queryModel);
                // Filling a copy leaves the template file itself unchanged for later exports.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                handler.GetWorksheet(0);
                BuildWorksheet(handler, articlesReport, model);

                return handler.SaveMemoryStream();
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception with the same message and the original as
                // InnerException, so callers that catch a specific exception type see only
                // Exception.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // Runs on success and on failure. The handler opened on the working copy is
                // disposed before the copy is deleted. If the copy step itself threw, handler is
                // still null and only the delete runs.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Produces the per-category report as a .docx stream. It reads rows through SaveAsync,
        /// opens the template, clones it, and extends the first table of the first section with one
        /// header cell per shown state and one row per category. Only the clone is saved, to a new
        /// stream; the template file is never written.
        /// </summary>
        public async Task<MemoryStream> ExportDocxArticlesReport(Guid applicationId, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            string wwwRootPath = _environment.WebRootPath;
            string folderName = "DocxTemplate";
            string templateFile = Path.Combine(wwwRootPath, folderName, "ExportArticlesReport.docx");
            try
            {
                // SaveAsync gets the caller's queryModel itself, and that same object decides the
                // columns below.
                List<ETLArticleReportByWorkflowState> articlesReport = await this.SaveAsync(applicationId, queryModel);
                // The template is loaded as Docx; the using blocks dispose the template stream, the
                // loaded document and its clone when the method returns.
                using (FileStream templateStream = new FileStream(templateFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                using (WordDocument document = new WordDocument(templateStream, FormatType.Docx))
                {
                    // All edits go to the clone, which is the document that gets saved.
                    using var mergeDoc = document.Clone();

                    // State columns are appended to the right of the cells the template's header
                    // row already has. The body code below writes the row number, category and
                    // total into cells 0 to 2 and state values from cell 3 on.
                    WTable table = (WTable)mergeDoc.Sections[0].Tables[0];
                    // A null or empty WorkflowStates means every state column, added in the else
                    // branch below.
                    if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                    {
                        var workflowStates = queryModel.WorkflowStates;

                       
                        // Each match appends one header cell. The order of these checks, not the
                        // order of WorkflowStates, fixes the column order, and the body loop below
                        // tests the same conditions in the same order so that values land under
                        // the right header.
                        if (workflowStates.Contains("Đã xuất bản"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Đã xuất bản");
                        }
                        if (workflowStates.Contains("Đang soạn thảo"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Đang soạn thảo");
                        }
                       
                        if (workflowStates.Contains("Chờ BTV biên tập"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ BTV biên tập");
                        }
                        if (workflowStates.Contains("Chờ TPP TKTS duyệt"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ TPP TKTS duyệt");
                        }
                        if (workflowStates.Contains("Bị gỡ xuất bản"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Bị gỡ xuất bản");
                        }
                        // "Bị Trả lại" appears only when all three listed return states are
                        // selected. With one or two of them selected, no column appears and their
                        // counts are not shown.
                        if (workflowStates.Contains("Bị TPP TKTS trả lại cho PV,CTV")
                            && workflowStates.Contains("Bị TPP TKTS trả lại cho TPPV")
                            && workflowStates.Contains("Bị PTBT,TBT trả lại"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Bị Trả lại");
                        }
                        
                        // Both states of this pair must be selected to get the combined column;
                        // selecting only "Chờ TBT duyệt" adds nothing.
                        if (workflowStates.Contains("Chờ TBT duyệt") && workflowStates.Contains("Chờ PTBT duyệt"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ PTBT, TBT duyệt");
                        }
                        // Same pair rule: one combined column only when both states are selected.
                        if (workflowStates.Contains("Chờ TPP PV duyệt") && workflowStates.Contains("Chờ TPP TKTS phân công biên tập"))
                        {
                            table.Rows[0].AddCell().AddParagraph().AppendText("Chờ phân công biên tập");
                        }

                    }
                    else
                    {
                        // With no selection all eight headers are appended, in the order of the
                        // body cells 3 to 10.
                        table.Rows[0].AddCell().AddParagraph().AppendText("Đã xuất bản");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Bị gỡ xuất bản");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Bị Trả lại");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ PTBT, TBT duyệt");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ TPP TKTS duyệt");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ BTV biên tập");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Chờ phân công biên tập");
                        table.Rows[0].AddCell().AddParagraph().AppendText("Đang soạn thảo");

                    }




                    // Numbers the body rows from 1, independent of the table's own row indexes.
                    int i = 1;
                    foreach (var articleReport in articlesReport)
                    {
                        // The four split counts are read up front because two of the combined
                        // columns show sums of pairs.
                        int totalChoTPPPVduyet = articleReport.ChoTPPPVduyet;
                        int totalChoTPPTKTSphanCongBienTap = articleReport.ChoTPPTKTSphanCongBienTap;
                        int totalChoTBTduyet = articleReport.ChoTBTduyet;
                        int totalChoPTBTduyet = articleReport.ChoPTBTduyet;
                        // The cell indexes used below assume the new row has as many cells as the
                        // header row, which by now holds the template's cells plus one per
                        // appended state header.
                        WTableRow row = table.AddRow();
                        row.Cells[0].AddParagraph().AppendText((i++).ToString());
                        row.Cells[1].AddParagraph().AppendText(articleReport.CategoryName.ToString());
                        // TotalAmount is written first; in the filtered branch it is replaced at
                        // the end by the sum of the shown columns.
                        row.Cells[2].AddParagraph().AppendText(articleReport.TotalAmount.ToString());
                        // Each state cell gets this width of 50 points.
                        float width = 50;
                        int cellIndex = 3;
                        // These are the same conditions as the header block, in the same order, so
                        // cellIndex advances in step with the header cells.
                        if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                        {
                            // Sums only the values put in this row. For example, with only "Đã
                            // xuất bản" and "Đang soạn thảo" selected and counts 5 and 3, cells 3
                            // and 4 get 5 and 3, and cell 2 ends up showing 8 whatever TotalAmount
                            // was.
                            int total = 0;
                            var workflowStates = queryModel.WorkflowStates;
                            if (workflowStates.Contains("Đã xuất bản"))
                            {
                                row.Cells[cellIndex].AddParagraph().AppendText(articleReport.DaXuatBan.ToString() ?? "0");
                                row.Cells[cellIndex].Width = width;
                                total += articleReport.DaXuatBan;
                                cellIndex++;
                            }
                            if (workflowStates.Contains("Đang soạn thảo"))
                            {
                                row.Cells[cellIndex].AddParagraph().AppendText(articleReport.DangSoanThao.ToString() ?? "0");
                                row.Cells[cellIndex].Width = width;
                                total += articleReport.DangSoanThao;
                                cellIndex++;
                            }
                            if (workflowStates.Contains("Chờ BTV biên tập"))
                            {
                                row.Cells[cellIndex].AddParagraph().AppendText(articleReport.ChoBTVbienTap.ToString() ?? "0");
                                row.Cells[cellIndex].Width = width;
                                total += articleReport.ChoBTVbienTap;
                                cellIndex++;
                            }
                            if (workflowStates.Contains("Chờ TPP TKTS duyệt"))
                            {
                                row.Cells[cellIndex].AddParagraph().AppendText(articleReport.ChoTPPTKTSduyet.ToString() ?? "0");
                                row.Cells[cellIndex].Width = width;
                                total += articleReport.ChoTPPTKTSduyet;
                                cellIndex++;
                            }
                            if (workflowStates.Contains("Bị gỡ xuất bản"))
                            {
                                row.Cells[cellIndex].AddParagraph().AppendText(articleReport.BiGoXuatBan.ToString() ?? "0");
                                row.Cells[cellIndex].Width = width;
                                total += articleReport.BiGoXuatBan;
                                cellIndex++;
                            }
                            if (workflowStates.Contains("Bị TPP TKTS trả lại cho PV,CTV")
                            && workflowStates.Contains("Bị TPP TKTS trả lại cho TPPV")
                            && workflowStates.Contains("Bị PTBT,TBT trả lại"))
                            {
                                row.Cells[cellIndex].AddParagraph().AppendText(articleReport.BiTraLai.ToString() ?? "0");
                                row.Cells[cellIndex].Width = width;
                                total += articleReport.BiTraLai;
                                cellIndex++;
                            }
                           
                            if (workflowStates.Contains("Chờ TBT duyệt") && workflowStates.Contains("Chờ PTBT duyệt"))
                            {
                                // Combined column: ChoTBTduyet 2 and ChoPTBTduyet 4 show 6 in one
                                // cell and add 6 to total.
                                row.Cells[cellIndex].AddParagraph().AppendText((totalChoTBTduyet + totalChoPTBTduyet).ToString());
                                row.Cells[cellIndex].Width = width;
                                total += (totalChoTBTduyet + totalChoPTBTduyet);
                                cellIndex++;
                            }
                            if (workflowStates.Contains("Chờ TPP PV duyệt") && workflowStates.Contains("Chờ TPP TKTS phân công biên tập"))    
                            {
                                // Combined column for the pair ChoTPPPVduyet and
                                // ChoTPPTKTSphanCongBienTap, shown and counted as their sum.
                                row.Cells[cellIndex].AddParagraph().AppendText((totalChoTPPPVduyet + totalChoTPPTKTSphanCongBienTap).ToString());
                                row.Cells[cellIndex].Width = width;
                                total += totalChoTPPPVduyet + totalChoTPPTKTSphanCongBienTap;
                                cellIndex++;
                            }
                            // Replaces the text of the paragraph added to cell 2 earlier, so the
                            // cell shows the sum of the selected columns instead of TotalAmount.
                            row.Cells[2].LastParagraph.Text = total.ToString();
                        }
                        else
                        {
                            // Unfiltered rows fill cells 3 to 10 at fixed positions and keep
                            // TotalAmount in cell 2.
                            row.Cells[3].AddParagraph().AppendText(articleReport.DaXuatBan.ToString() ?? "0");
                            row.Cells[3].Width = width;
                            row.Cells[4].AddParagraph().AppendText(articleReport.BiGoXuatBan.ToString() ?? "0");
                            row.Cells[4].Width = width;
                            row.Cells[5].AddParagraph().AppendText(articleReport.BiTraLai.ToString() ?? "0");
                            row.Cells[5].Width = width;
                            row.Cells[6].AddParagraph().AppendText((totalChoTBTduyet + totalChoPTBTduyet).ToString());
                            row.Cells[6].Width = width;
                            row.Cells[7].AddParagraph().AppendText(articleReport.ChoTPPTKTSduyet.ToString() ?? "0");
                            row.Cells[7].Width = width;
                            row.Cells[8].AddParagraph().AppendText(articleReport.ChoBTVbienTap.ToString() ?? "0");
                            row.Cells[8].Width = width;
                            row.Cells[9].AddParagraph().AppendText((totalChoTPPPVduyet + totalChoTPPTKTSphanCongBienTap).ToString());
                            row.Cells[9].Width = width;
                            row.Cells[10].AddParagraph().AppendText(articleReport.DangSoanThao.ToString() ?? "0");
                            row.Cells[10].Width = width;
                        }
                    }

                    // A fresh stream is returned to the caller. Position is reset to 0 so the
                    // caller reads from the start rather than from the end of the written data.
                    MemoryStream memoryStream = new MemoryStream();
                    mergeDoc.Save(memoryStream, Syncfusion.DocIO.FormatType.Docx);
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }
            catch (Exception ex)
            {
                // Rethrown as in the Excel exports.
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// Writes one sheet row per category starting at row 2, and writes the header texts into
        /// row 1 as it goes, using the same selection rules as the Word export. The styles are
        /// created once and shared by every cell they are assigned to.
        /// </summary>
        private void BuildWorksheet(ExcelFileHandler handler, List<ETLArticleReportByWorkflowState> articlesReport, ETLArticleReportByWorkflowStateQueryModel queryModel)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle cellStyleCenter = handler.CreateStyleTableRowCenter();
            IStyle cellStyleRight = handler.CreateStyleTableRowRight();
            IStyle cellStyleLeft = handler.CreateStyleTableRowLeft();
            IStyle cellStyleHeader = handler.StyleHeader();
            // Row 1 is the header row; data starts at row 2.
            worksheet.SetDefaultRowStyle(1,cellStyleHeader);
            int index = 2;
            // When articlesReport is null, the lifted comparison with a null Count is false and no
            // row is written. With a null or empty list the header cells in row 1 also stay as the
            // template has them, since they are written only inside this loop.
            for (int i = 0; i < articlesReport?.Count; i++)
            {
                int totalChoTPPPVduyet = articlesReport[i].ChoTPPPVduyet;
                int totalChoTPPTKTSphanCongBienTap = articlesReport[i].ChoTPPTKTSphanCongBienTap;
                int totalChoTBTduyet = articlesReport[i].ChoTBTduyet;
                int totalChoPTBTduyet = articlesReport[i].ChoPTBTduyet;
                // Column A holds the 1-based position, B the category name, and C starts as
                // TotalAmount.
                worksheet.Range[$"A{index}"].Number = i + 1;
                worksheet.Range[$"A{index}"].CellStyle = cellStyleCenter;

                worksheet.Range[$"B{index}"].Text = articlesReport[i].CategoryName;
                worksheet.Range[$"B{index}"].CellStyle = cellStyleLeft;

                worksheet.Range[$"C{index}"].Number = articlesReport[i].TotalAmount;
                worksheet.Range[$"C{index}"].CellStyle = cellStyleCenter;

                // The column letter starts at D and moves one letter per shown state. With at most
                // eight state columns it ends at K, so the char arithmetic stays within single
                // letters.
                if (queryModel.WorkflowStates != null && queryModel.WorkflowStates.Any())
                {
                    int total = 0;
                    char column = 'D';
                    var workflowStates = queryModel.WorkflowStates;
                    if (workflowStates.Contains("Đã xuất bản"))
                    {
                        // Header text is rewritten with the same value for every data row, so the
                        // final state of row 1 is the same as after the first row.
                        worksheet.Range[$"{column}{1}"].Text = "Đã xuất bản";
                        worksheet.Range[$"{column}{index}"].Number = articlesReport[i].DaXuatBan;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += articlesReport[i].DaXuatBan;
                        // Clears the header cell to the right of this column. Each later selected
                        // column overwrites that blank with its own header, so only the cell one
                        // past the last shown column stays cleared; selecting two states writes D1
                        // and E1 and leaves F1 empty.
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                    }
                    if (workflowStates.Contains("Đang soạn thảo"))
                    {
                        worksheet.Range[$"{column}{1}"].Text = "Đang soạn thảo";
                        worksheet.Range[$"{column}{index}"].Number = articlesReport[i].DangSoanThao;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += articlesReport[i].DangSoanThao;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                    }
                    if (workflowStates.Contains("Chờ BTV biên tập"))
                    {
                        worksheet.Range[$"{column}{1}"].Text = "Chờ BTV biên tập";
                        worksheet.Range[$"{column}{index}"].Number = articlesReport[i].ChoBTVbienTap;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += articlesReport[i].ChoBTVbienTap;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                    }
                    if (workflowStates.Contains("Chờ TPP TKTS duyệt"))
                    {
                        worksheet.Range[$"{column}{1}"].Text = "Chờ TPP TKTS duyệt";
                        worksheet.Range[$"{column}{index}"].Number = articlesReport[i].ChoTPPTKTSduyet;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += articlesReport[i].ChoTPPTKTSduyet;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                    }
                    if (workflowStates.Contains("Bị gỡ xuất bản"))
                    {
                        worksheet.Range[$"{column}{1}"].Text = "Bị gỡ xuất bản";
                        worksheet.Range[$"{column}{index}"].Number = articlesReport[i].BiGoXuatBan;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += articlesReport[i].BiGoXuatBan;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                    }
                    // Same all-three rule as the Word export: the returned column exists only when
                    // every return state is selected.
                    if (workflowStates.Contains("Bị TPP TKTS trả lại cho PV,CTV")
                     && workflowStates.Contains("Bị TPP TKTS trả lại cho TPPV")
                     && workflowStates.Contains("Bị PTBT,TBT trả lại"))
                    {
                        worksheet.Range[$"{column}{1}"].Text = "Bị Trả lại";
                        worksheet.Range[$"{column}{index}"].Number = articlesReport[i].BiTraLai;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += articlesReport[i].BiTraLai;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                    }
                   
                     // Same pair rule: the column shows the sum of ChoTBTduyet and ChoPTBTduyet
                     // and adds it to total.
                     if (workflowStates.Contains("Chờ TBT duyệt") && workflowStates.Contains("Chờ PTBT duyệt"))
                     {
                        worksheet.Range[$"{column}{1}"].Text = "Chờ PTBT, TBT duyệt";
                        worksheet.Range[$"{column}{index}"].Number = totalChoTBTduyet + totalChoPTBTduyet;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += totalChoTBTduyet + totalChoPTBTduyet;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                     }
                     // Shows ChoTPPPVduyet plus ChoTPPTKTSphanCongBienTap, only when both states
                     // are selected.
                     if (workflowStates.Contains("Chờ TPP PV duyệt") && workflowStates.Contains("Chờ TPP TKTS phân công biên tập"))
                     {
                        worksheet.Range[$"{column}{1}"].Text = "Chờ phân công biên tập";
                        worksheet.Range[$"{column}{index}"].Number = totalChoTPPPVduyet + totalChoTPPTKTSphanCongBienTap;
                        worksheet.Range[$"{column}{index}"].CellStyle = cellStyleCenter;
                        total += totalChoTPPPVduyet + totalChoTPPTKTSphanCongBienTap;
                        char nextColumn = (char)(column + 1);
                        worksheet.Range[$"{nextColumn}{1}"].Text = "";
                        column++;
                     }
                    // C is overwritten with the sum of the shown columns; shown counts of 5, 0 and
                    // 6 give 11.
                    worksheet.Range[$"C{index}"].Number = total;
                    worksheet.Range[$"C{index}"].CellStyle = cellStyleCenter;
                }
                else
                {
                    // Unfiltered rows keep TotalAmount in C and lay out all eight state columns at
                    // fixed letters D to K, writing their headers into row 1.
                    worksheet.Range[$"C{index}"].Number = articlesReport[i].TotalAmount;
                    worksheet.Range[$"C{index}"].CellStyle = cellStyleCenter;

                    worksheet.Range[$"D{1}"].Text = "Đã xuất bản";
                    worksheet.Range[$"D{index}"].Number = articlesReport[i].DaXuatBan;
                    worksheet.Range[$"D{index}"].CellStyle = cellStyleCenter;
                    
                    worksheet.Range[$"E{1}"].Text = "Bị gỡ xuất bản";
                    worksheet.Range[$"E{index}"].Number = articlesReport[i].BiGoXuatBan;
                    worksheet.Range[$"E{index}"].CellStyle = cellStyleCenter;

                    worksheet.Range[$"F{1}"].Text = "Bị Trả lại";
                    worksheet.Range[$"F{index}"].Number = articlesReport[i].BiTraLai;
                    worksheet.Range[$"F{index}"].CellStyle = cellStyleCenter;
                    
                    worksheet.Range[$"G{1}"].Text = "Chờ PTBT, TBT duyệt";
                    worksheet.Range[$"G{index}"].Number = totalChoTBTduyet + totalChoPTBTduyet;
                    worksheet.Range[$"G{index}"].CellStyle = cellStyleCenter;
                    
                    worksheet.Range[$"H{1}"].Text = "Chờ TPP TKTS duyệt";
                    worksheet.Range[$"H{index}"].Number = articlesReport[i].ChoTPPTKTSduyet;
                    worksheet.Range[$"H{index}"].CellStyle = cellStyleCenter;

                    worksheet.Range[$"I{1}"].Text = "Chờ BTV biên tập";
                    worksheet.Range[$"I{index}"].Number = articlesReport[i].ChoBTVbienTap;
                    worksheet.Range[$"I{index}"].CellStyle = cellStyleCenter;

                    worksheet.Range[$"J{1}"].Text = "Chờ phân công biên tập";
                    worksheet.Range[$"J{index}"].Number = totalChoTPPPVduyet + totalChoTPPTKTSphanCongBienTap;
                    worksheet.Range[$"J{index}"].CellStyle = cellStyleCenter;
                    
                    worksheet.Range[$"K{1}"].Text = "Đang soạn thảo";
                    worksheet.Range[$"K{index}"].Number = articlesReport[i].DangSoanThao;
                    worksheet.Range[$"K{index}"].CellStyle = cellStyleCenter;
                    

                }
               
                index++;
            }
        }

        private void CheckQueryWorkflowStates(List<string> workflowStates)
        {
            foreach(var item in workflowStates)
            {
               
            }
        }

        /// <summary>
        /// Exports the article statistic list as an .xlsx stream. It fetches one page of records,
        /// fills a copy of the template, and follows the same copy, dispose and delete sequence as
        /// ExportExcelArticlesReport.
        /// </summary>
        public async Task<MemoryStream> ExportETLArticleStatisticByPublishStartDate(Guid applicationId, ETLArticleStatisticByPublishStartDateQueryModel queryModel)
        {
            string wwwRootPath = _environment.WebRootPath;
            string folderName = "ExcelTemplate";
            string templateFile = Path.Combine(wwwRootPath, folderName, "ExportETLArticleStatisticByPublishStartDate.xlsx");
            // A working copy of its own beside the template, as in the other Excel export.
            string virtualFile = Path.Combine(wwwRootPath, folderName, $"Virtual_{Guid.NewGuid()}_ExportETLArticleStatisticByPublishStartDate.xlsx");
            ExcelFileHandler? handler = null;
            try
            {
                // Overwrites the paging on the caller's model; records beyond the first 9999 are
                // not exported.
                queryModel.PageSize = 9999;
                queryModel.CurrentPage = 1;
                var data = await _eTLArticleStatisticByPublishStartDateService.GetAllAsync(applicationId, queryModel);

                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                handler.GetWorksheet(0);
                // Only the Content of the paged result is written; the list is materialised before
                // it is passed on.
                BuildWorksheetETLArticleStatisticByPublishStartDate(handler, data.Content.ToList());

                return handler.SaveMemoryStream();
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that keeps the message and carries the original as
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // The same cleanup order: dispose the handler first, then delete the working copy,
                // on both success and failure.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        /// <summary>
        /// Writes the articles from row 3 down, one sheet row per author (at least one per article),
        /// and puts the article-level columns on the first of those rows.
        /// </summary>
        private void BuildWorksheetETLArticleStatisticByPublishStartDate(ExcelFileHandler handler, List<ETLArticleStatisticByPublishStartDate> articleStatistics)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle cellStyleCenter = handler.CreateStyleTableRowCenter();
            IStyle cellStyleRight = handler.CreateStyleTableRowRight();
            IStyle cellStyleLeft = handler.CreateStyleTableRowLeft();
            
            // Rows 1 and 2 are left as the template has them.
            int index = 3;
            int number = 1;
            foreach (var data in articleStatistics)
            {
                // Column A numbers the articles from 1, whatever rows their authors take.
                worksheet.Range[$"A{index}"].Number = number++;
                worksheet.Range[$"A{index}"].CellStyle = cellStyleCenter;

                worksheet.Range[$"B{index}"].Text = data.Name;
                worksheet.Range[$"B{index}"].CellStyle = cellStyleLeft;

                worksheet.Range[$"C{index}"].Text = data.Uri;
                worksheet.Range[$"C{index}"].CellStyle = cellStyleLeft;

                worksheet.Range[$"D{index}"].Text = data.MainCategoryName;
                worksheet.Range[$"D{index}"].CellStyle = cellStyleLeft;

                worksheet.Range[$"E{index}"].Text = data.StorylineName;
                worksheet.Range[$"E{index}"].CellStyle = cellStyleLeft;
                int indexLine = index;
                foreach (var author in data.Authors)
                {
                    worksheet.Range[$"F{index}"].Text = author.AuthorName;
                    worksheet.Range[$"F{index}"].CellStyle = cellStyleLeft;

                    worksheet.Range[$"G{index}"].Text = author.AuthorPseudonym;
                    worksheet.Range[$"G{index}"].CellStyle = cellStyleLeft;
                    index++;
                }
                // An article without authors still takes its own row.
                index = Math.Max(index, indexLine + 1);
                
                // The publish date is written as dd/MM/yyyy text, not as a date value, so the
                // sheet treats it as a string.
                worksheet.Range[$"H{indexLine}"].Text = data?.PublishStartDate?.ToString("dd/MM/yyyy") ?? string.Empty;
                worksheet.Range[$"H{indexLine}"].CellStyle = cellStyleRight;

                worksheet.Range[$"I{indexLine}"].Text = data.WorkflowState;
                worksheet.Range[$"I{indexLine}"].CellStyle = cellStyleLeft;

                // A missing PageViews value is written as 0.
                worksheet.Range[$"K{indexLine}"].Number = data.PageViews.HasValue ? data.PageViews.Value : 0;
                worksheet.Range[$"K{indexLine}"].CellStyle = cellStyleRight;

            }
        }
    }
}
