/*
 * Stand-in for Syncfusion.DocIO (paid, not served): the members the built files call, over
 * DocumentFormat.OpenXml. Sections[0] is the document's body.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Docx
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        private readonly WordprocessingDocument _document;

        /// <summary>Loads a copy of the stream's document; the stream stays its caller's.</summary>
        public WordDocument(Stream stream, FormatType formatType)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            _document = WordprocessingDocument.Open(copy, true);
        }

        private WordDocument(WordprocessingDocument document) => _document = document;

        /// <summary>
        /// Unlike DocIO, which keeps one entry per section of the document, this stub always
        /// returns a single section over the whole body, built anew on each read.
        /// </summary>
        public List<WSection> Sections => new List<WSection> { new WSection(_document.MainDocumentPart.Document.Body) };

        public WordDocument Clone() => new WordDocument(_document.Clone(new MemoryStream(), true));

        /// <summary>
        /// formatType is ignored here, and the package is always written as it stands, whereas
        /// DocIO writes the format it is asked for.
        /// </summary>
        public void Save(Stream stream, FormatType formatType)
        {
            using (_document.Clone(stream))
            {
            }
        }

        public void Dispose() => _document.Dispose();
    }

    public class WSection
    {
        private readonly Body _body;

        public WSection(Body body) => _body = body;

        public List<WTable> Tables => _body.Elements<Table>().Select(table => new WTable(table)).ToList();
    }

    public class WTable
    {
        private readonly Table _table;

        public WTable(Table table) => _table = table;

        public List<WTableRow> Rows => _table.Elements<TableRow>().Select(row => new WTableRow(row)).ToList();

        /// <summary>Appends a row with as many empty cells as the last row has.</summary>
        public WTableRow AddRow()
        {
            // DocIO's AddRow copies the last row's cell formatting by default, while this stub
            // only appends as many bare cells.
            var cellCount = _table.Elements<TableRow>().Last().Elements<TableCell>().Count();
            var row = _table.AppendChild(new TableRow());
            for (int i = 0; i < cellCount; i++)
            {
                row.AppendChild(new TableCell());
            }
            return new WTableRow(row);
        }
    }

    public class WTableRow
    {
        private readonly TableRow _row;

        public WTableRow(TableRow row) => _row = row;

        public List<WTableCell> Cells => _row.Elements<TableCell>().Select(cell => new WTableCell(cell)).ToList();

        /// <summary>Appends an empty cell, widening the table's grid when the row outgrows it.</summary>
        public WTableCell AddCell()
        {
            var cell = _row.AppendChild(new TableCell());
            var grid = _row.Parent?.GetFirstChild<TableGrid>();
            if (grid != null && grid.Elements<GridColumn>().Count() < _row.Elements<TableCell>().Count())
            {
                grid.AppendChild(new GridColumn { Width = "1000" });
            }
            return new WTableCell(cell);
        }
    }

    public class WTableCell
    {
        private readonly TableCell _cell;

        public WTableCell(TableCell cell) => _cell = cell;

        public WParagraph AddParagraph() => new WParagraph(_cell.AppendChild(new Paragraph()));

        public WParagraph LastParagraph => new WParagraph(_cell.Elements<Paragraph>().Last());

        /// <summary>The cell's width in points.</summary>
        public float Width
        {
            set
            {
                _cell.TableCellProperties ??= new TableCellProperties();
                _cell.TableCellProperties.TableCellWidth = new TableCellWidth { Width = ((int)(value * 20)).ToString(), Type = TableWidthUnitValues.Dxa };
            }
        }
    }

    public class WParagraph
    {
        private readonly Paragraph _paragraph;

        public WParagraph(Paragraph paragraph) => _paragraph = paragraph;

        public void AppendText(string text) => _paragraph.AppendChild(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));

        public string Text
        {
            set
            {
                _paragraph.RemoveAllChildren<Run>();
                AppendText(value);
            }
        }
    }
}
