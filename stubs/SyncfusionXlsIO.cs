/*
 * Stand-in for Syncfusion.XlsIO (paid, not served): the members the built files call, over
 * ClosedXML. ExcelFileHandler (Framework.cs) opens the workbooks.
 */
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Declares no members, unlike Syncfusion's IStyle, which carries font, alignment and border
    /// settings; the setters below cast to this stub's XlsStyle, so any other IStyle throws
    /// InvalidCastException.
    /// </summary>
    public interface IStyle
    {
    }

    public interface IRange
    {
        /// <summary>The range at an address such as "B3", on the same sheet.</summary>
        IRange this[string address] { get; }
        string Text { set; }
        double Number { set; }
        IStyle CellStyle { set; }
    }

    public interface IWorksheet
    {
        IRange Range { get; }
        void SetDefaultRowStyle(int rowIndex, IStyle style);
    }

    internal class XlsStyle : IStyle
    {
        private readonly XLAlignmentHorizontalValues _alignment;
        private readonly bool _bold;

        public XlsStyle(XLAlignmentHorizontalValues alignment, bool bold)
        {
            _alignment = alignment;
            _bold = bold;
        }

        public void ApplyTo(IXLStyle style)
        {
            style.Alignment.Horizontal = _alignment;
            style.Font.Bold = _bold;
            style.Border.OutsideBorder = XLBorderStyleValues.Thin;
        }
    }

    internal class XlsRange : IRange
    {
        private readonly IXLWorksheet _sheet;
        private readonly IXLRange _range;

        public XlsRange(IXLWorksheet sheet, IXLRange range)
        {
            _sheet = sheet;
            _range = range;
        }

        public IRange this[string address] => new XlsRange(_sheet, _sheet.Range(address));

        public string Text
        {
            set => _range.Value = value;
        }

        public double Number
        {
            set => _range.Value = value;
        }

        public IStyle CellStyle
        {
            set => ((XlsStyle)value).ApplyTo(_range.Style);
        }
    }

    internal class XlsWorksheet : IWorksheet
    {
        private readonly IXLWorksheet _sheet;

        public XlsWorksheet(IXLWorksheet sheet) => _sheet = sheet;

        public IRange Range => new XlsRange(_sheet, _sheet.Range("A1"));

        public void SetDefaultRowStyle(int rowIndex, IStyle style) => ((XlsStyle)style).ApplyTo(_sheet.Row(rowIndex).Style);
    }
}
