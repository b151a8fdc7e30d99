// Replacement for Microsoft.Office.Interop.Excel (Excel automation), which can't run here: only the members that
// 001_TorneNix's clsExcel calls, handing on to NPOI, which writes, reopens and evaluates real .xls (BIFF8) workbooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlWorkbookNormal = -4143 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }
    public enum XlDirection { xlDown = -4121 }
    public enum XlHAlign { xlHAlignCenter = -4108 }
    public enum XlLineStyle { xlContinuous = 1, xlDouble = -4119 }
    public enum XlBordersIndex { xlEdgeBottom = 9 }

    public class Application
    {
        internal Workbook ActiveWorkbook;

        public Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }
        /// <summary>
        /// DisplayAlerts is only stored here and nothing reads it, whereas Excel uses it to
        /// suppress prompts such as overwrite confirmations.
        /// </summary>
        public bool DisplayAlerts { get; set; } = true;
        public Window ActiveWindow => ActiveWorkbook?.Window;

        /// <summary>
        /// Excel's Quit ends the Excel process, while this stub only forgets the active workbook.
        /// </summary>
        public void Quit() { ActiveWorkbook = null; }
    }

    public class Workbooks
    {
        readonly Application app;
        internal Workbooks(Application app) { this.app = app; }

        /// <summary>A new workbook with Excel's three empty sheets.</summary>
        public Workbook Add(object Template = null)
        {
            var wb = new HSSFWorkbook();
            for (int i = 1; i <= 3; i++)
                wb.CreateSheet("Sheet" + i);
            return app.ActiveWorkbook = new Workbook(app, wb, null);
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null,
            object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            // Every argument but Filename is ignored, so ReadOnly and Password have no effect as
            // they would in Excel, and only .xls (BIFF8) files can be read here.
            using (var fs = File.OpenRead(Filename))
                return app.ActiveWorkbook = new Workbook(app, new HSSFWorkbook(fs), Filename);
        }
    }

    public class Workbook
    {
        internal readonly Application App;
        internal readonly HSSFWorkbook Book;
        internal readonly Window Window;
        internal int Active;
        string path;
        readonly Dictionary<string, short> formats = new Dictionary<string, short>();

        internal Workbook(Application app, HSSFWorkbook book, string path)
        {
            App = app;
            Book = book;
            this.path = path;
            Window = new Window(this);
            Active = Math.Min(Math.Max(book.ActiveSheetIndex, 0), book.NumberOfSheets - 1);
        }

        public Sheets Sheets => new Sheets(this);
        public Sheets Worksheets => Sheets;

        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null, object ReadOnlyRecommended = null,
            object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null, object AddToMru = null,
            object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            // FileFormat, Password and the other options are ignored: the file is always written
            // as BIFF8 .xls. An existing file is overwritten without the prompt Excel shows when
            // DisplayAlerts is true.
            path = (string)Filename;
            Write();
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (Filename is string name)
                path = name;
            if (SaveChanges is bool save && save && path != null)
                Write();
            if (App.ActiveWorkbook == this)
                App.ActiveWorkbook = null;
        }

        // Like Excel, the file keeps the formulas' last values, so a reader without a formula engine sees them too.
        void Write()
        {
            HSSFFormulaEvaluator.EvaluateAllFormulaCells(Book);
            Book.SetActiveSheet(Active);
            Book.SetSelectedTab(Active);
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                Book.Write(fs);
        }

        internal short Format(string format)
        {
            if (!formats.TryGetValue(format, out short index))
                formats[format] = index = Book.CreateDataFormat().GetFormat(format);
            return index;
        }

        /// <summary>A style equal to basis with one change, taken from the workbook's styles when one matches, else made.</summary>
        internal ICellStyle Derive(ICellStyle basis, Action<StyleKey> change)
        {
            var key = new StyleKey(basis);
            change(key);
            // Cell styles start at 15; those below are Excel's built-in style records.
            for (short i = 15; i < Book.NumCellStyles; i++)
            {
                var s = Book.GetCellStyleAt(i);
                if (key.Equals(new StyleKey(s)))
                    return s;
            }
            var made = Book.CreateCellStyle();
            made.CloneStyleFrom(basis);
            key.ApplyTo(made);
            made.SetFont(Book.GetFontAt(key.Font));
            return made;
        }

        internal short FontIndex(IFont basis, bool bold, double points, short color)
        {
            var font = Book.FindFont(bold, color, (short)(points * 20), basis.FontName, basis.IsItalic, basis.IsStrikeout, basis.TypeOffset, basis.Underline);
            if (font == null)
            {
                font = Book.CreateFont();
                font.FontName = basis.FontName;
                font.IsBold = bold;
                font.FontHeight = points * 20;
                font.Color = color;
            }
            return font.Index;
        }

        internal short ColorIndex(object oleColor)
        {
            int bgr = Convert.ToInt32(oleColor);
            return Book.GetCustomPalette().FindSimilarColor((byte)(bgr & 0xFF), (byte)(bgr >> 8 & 0xFF), (byte)(bgr >> 16 & 0xFF)).Indexed;
        }
    }

    /// <summary>The style properties the automation calls set.</summary>
    internal sealed class StyleKey : IEquatable<StyleKey>
    {
        public short Font, Fill, Format;
        public HorizontalAlignment Align;
        public FillPattern Pattern;
        public BorderStyle Top, Bottom, Left, Right;

        public StyleKey(ICellStyle s)
        {
            Font = s.FontIndex; Fill = s.FillForegroundColor; Format = s.DataFormat; Align = s.Alignment; Pattern = s.FillPattern;
            Top = s.BorderTop; Bottom = s.BorderBottom; Left = s.BorderLeft; Right = s.BorderRight;
        }

        public void ApplyTo(ICellStyle s)
        {
            s.FillForegroundColor = Fill; s.DataFormat = Format; s.Alignment = Align; s.FillPattern = Pattern;
            s.BorderTop = Top; s.BorderBottom = Bottom; s.BorderLeft = Left; s.BorderRight = Right;
        }

        public bool Equals(StyleKey o) => Font == o.Font && Fill == o.Fill && Format == o.Format && Align == o.Align && Pattern == o.Pattern
            && Top == o.Top && Bottom == o.Bottom && Left == o.Left && Right == o.Right;
    }

    public class Sheets
    {
        readonly Workbook wb;
        internal Sheets(Workbook wb) { this.wb = wb; }

        public int Count => wb.Book.NumberOfSheets;

        /// <summary>
        /// Excel also takes a sheet name as the index, but here the index is converted to Int32, so
        /// a name throws.
        /// </summary>
        public object get_Item(object Index) => new Worksheet(wb, wb.Book.GetSheetAt(Convert.ToInt32(Index) - 1));

        /// <summary>Like Excel: a new sheet goes before the active sheet and becomes the active one.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Before, After, Count and Type are ignored: one sheet is always made and placed at
            // the active sheet's position, whereas Excel places it by Before or After when they
            // are given.
            int n = wb.Book.NumberOfSheets + 1;
            while (wb.Book.GetSheet("Sheet" + n) != null)
                n++;
            var sheet = wb.Book.CreateSheet("Sheet" + n);
            wb.Book.SetSheetOrder(sheet.SheetName, wb.Active);
            wb.App.ActiveWorkbook = wb;
            return new Worksheet(wb, sheet);
        }
    }

    public class Worksheet
    {
        internal readonly Workbook Wb;
        internal readonly ISheet Sheet;

        internal Worksheet(Workbook wb, ISheet sheet) { Wb = wb; Sheet = sheet; }

        public Application Application => Wb.App;

        public string Name
        {
            get => Sheet.SheetName;
            set => Wb.Book.SetSheetName(Wb.Book.GetSheetIndex(Sheet), value);
        }

        public void Delete()
        {
            int index = Wb.Book.GetSheetIndex(Sheet);
            Wb.Book.RemoveSheetAt(index);
            if (Wb.Active > index || Wb.Active >= Wb.Book.NumberOfSheets)
                Wb.Active--;
        }

        public Range Cells => new Range(this, 1, 1, Range.MaxRow, Range.MaxColumn);

        /// <summary>"A1", "C2:K2", or two corner cells.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            // Excel also accepts Range objects as the corner arguments, but this cast needs
            // strings.
            string a = (string)Cell1, b = Cell2 as string;
            if (b == null && a.Contains(":"))
            {
                b = a.Substring(a.IndexOf(':') + 1);
                a = a.Substring(0, a.IndexOf(':'));
            }
            var first = new CellReference(a);
            var last = new CellReference(b ?? a);
            return new Range(this, first.Row + 1, first.Col + 1, last.Row + 1, last.Col + 1);
        }
    }

    public class Range
    {
        internal const int MaxRow = 65536, MaxColumn = 256;
        // Formats over more rows than this go to the columns' default styles instead of into cells.
        const int CellFormatRows = 256;

        readonly Worksheet ws;
        readonly int r1, c1, r2, c2;

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2) { this.ws = ws; this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2; }

        public int Row => r1;

        public object this[object RowIndex, object ColumnIndex]
        {
            get => new Range(ws, r1 + Convert.ToInt32(RowIndex) - 1, c1 + Convert.ToInt32(ColumnIndex) - 1, r1 + Convert.ToInt32(RowIndex) - 1, c1 + Convert.ToInt32(ColumnIndex) - 1);
            set => ((Range)this[RowIndex, ColumnIndex]).set_Value(null, value);
        }

        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);

        /// <summary>
        /// The assigned value is ignored and the cells are always centred, unlike Excel, which
        /// applies the alignment it is given.
        /// </summary>
        public object HorizontalAlignment { set => Format(k => k.Align = NPOI.SS.UserModel.HorizontalAlignment.Center); }

        public object NumberFormat { set { short f = ws.Wb.Format((string)value); Format(k => k.Format = f); } }
        /// <summary>
        /// Excel reads NumberFormatLocal in the user's locale, while this stub treats it exactly
        /// like NumberFormat.
        /// </summary>
        public object NumberFormatLocal { set => NumberFormat = value; }

        public object ColumnWidth { set { for (int c = c1; c <= c2; c++) ws.Sheet.SetColumnWidth(c - 1, (int)(Convert.ToDouble(value) * 256)); } }

        /// <summary>
        /// Across is ignored, so the whole range becomes one merged area, whereas Excel with Across
        /// true merges each row separately.
        /// </summary>
        public object Merge(object Across = null) => ws.Sheet.AddMergedRegion(new CellRangeAddress(r1 - 1, r2 - 1, c1 - 1, c2 - 1));

        /// <summary>Like Excel: "=..." is a formula, "" empties the cell, and a number in text becomes a number unless the cell is formatted as text.</summary>
        public void set_Value(object RangeValueDataType, object value)
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                {
                    ICell cell = Cell(r, c, true);
                    if (cell.CellType == CellType.Formula)
                        cell.SetBlank();
                    if (value == null || value is string e && e.Length == 0)
                        cell.SetBlank();
                    else if (value is string s)
                    {
                        if (s.StartsWith("="))
                            cell.SetCellFormula(s.Substring(1));
                        else if (cell.CellStyle.GetDataFormatString() != "@" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                            cell.SetCellValue(d);
                        else
                            cell.SetCellValue(s);
                    }
                    else if (value is bool b)
                        cell.SetCellValue(b);
                    else
                        cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }
        }

        /// <summary>The first cell's value as Excel hands it: double, string, bool, null when empty, an Int32 error code for an error.</summary>
        public object get_Value(object RangeValueDataType = null)
        {
            // Only the first cell is read, even for a larger range where Excel returns a
            // two-dimensional array, and a date-formatted cell gives its serial number rather than
            // the DateTime Excel's Value returns.
            ICell cell = Cell(r1, c1, false);
            if (cell == null)
                return null;
            if (cell.CellType == CellType.Formula)
            {
                CellValue v = ws.Wb.Book.GetCreationHelper().CreateFormulaEvaluator().Evaluate(cell);
                switch (v.CellType)
                {
                    case CellType.Numeric: return v.NumberValue;
                    case CellType.String: return v.StringValue;
                    case CellType.Boolean: return v.BooleanValue;
                    case CellType.Error: return unchecked((int)0x800A0000) + 2000 + v.ErrorValue;
                    default: return null;
                }
            }
            switch (cell.CellType)
            {
                case CellType.Numeric: return cell.NumericCellValue;
                case CellType.String: return cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                case CellType.Error: return unchecked((int)0x800A0000) + 2000 + cell.ErrorCellValue;
                default: return null;
            }
        }

        /// <summary>Ctrl+Down from the first cell: to the end of the filled block, else to the next filled cell or the last row.</summary>
        public Range get_End(XlDirection Direction)
        {
            // Direction is ignored and the search always goes down, unlike Excel, which also moves
            // up, left or right.
            int r = r1;
            if (Filled(r) && r < MaxRow && Filled(r + 1))
                while (r < MaxRow && Filled(r + 1))
                    r++;
            else
                do r++; while (r < MaxRow && !Filled(r));
            return new Range(ws, Math.Min(r, MaxRow), c1, Math.Min(r, MaxRow), c1);
        }

        bool Filled(int r)
        {
            ICell cell = Cell(r, c1, false);
            return cell != null && cell.CellType != CellType.Blank && !(cell.CellType == CellType.String && cell.StringCellValue.Length == 0);
        }

        ICell Cell(int r, int c, bool create)
        {
            IRow row = ws.Sheet.GetRow(r - 1);
            if (row == null)
            {
                if (!create)
                    return null;
                row = ws.Sheet.CreateRow(r - 1);
            }
            ICell cell = row.GetCell(c - 1);
            if (cell == null && create)
            {
                cell = row.CreateCell(c - 1);
                ICellStyle column = ws.Sheet.GetColumnStyle(c - 1);
                if (column != null)
                    cell.CellStyle = column;
            }
            return cell;
        }

        /// <summary>Changes the style of the cells of rows from..to (the whole range by default); a tall range changes its columns' default styles and the cells already there.</summary>
        internal void Format(Action<StyleKey> change, int from = 0, int to = 0)
        {
            if (from == 0) { from = r1; to = r2; }
            bool tall = to - from + 1 > CellFormatRows;
            for (int c = c1; c <= c2; c++)
            {
                if (tall)
                {
                    ICellStyle column = ws.Sheet.GetColumnStyle(c - 1) ?? ws.Wb.Book.GetCellStyleAt(15);
                    ws.Sheet.SetDefaultColumnStyle(c - 1, ws.Wb.Derive(column, change));
                }
                for (int r = from; r <= to; r++)
                {
                    if (tall && r - 1 > ws.Sheet.LastRowNum)
                        break;
                    ICell cell = Cell(r, c, !tall);
                    if (cell != null)
                        cell.CellStyle = ws.Wb.Derive(cell.CellStyle, change);
                }
            }
        }

        internal Workbook Book => ws.Wb;
        internal int LastRow => r2;
    }

    public class Interior
    {
        readonly Range range;
        internal Interior(Range range) { this.range = range; }

        public object Color
        {
            set { short c = range.Book.ColorIndex(value); range.Format(k => { k.Fill = c; k.Pattern = FillPattern.SolidForeground; }); }
        }
    }

    public class Font
    {
        readonly Range range;
        internal Font(Range range) { this.range = range; }

        public object Bold { set => Change(f => (Convert.ToBoolean(value), f.FontHeightInPoints, f.Color)); }
        public object Size { set => Change(f => (f.IsBold, Convert.ToDouble(value), f.Color)); }
        public object Color { set { short c = range.Book.ColorIndex(value); Change(f => (f.IsBold, f.FontHeightInPoints, c)); } }

        void Change(Func<IFont, (bool, double, short)> change)
        {
            var wb = range.Book;
            range.Format(k =>
            {
                IFont f = wb.Book.GetFontAt(k.Font);
                var (bold, points, color) = change(f);
                k.Font = wb.FontIndex(f, bold, points, color);
            });
        }
    }

    public class Borders
    {
        readonly Range range;
        internal Borders(Range range) { this.range = range; }

        /// <summary>Every edge of every cell of the range.</summary>
        public object LineStyle
        {
            set { BorderStyle b = Border.Style(value); range.Format(k => k.Top = k.Bottom = k.Left = k.Right = b); }
        }

        /// <summary>
        /// Index is ignored and the bottom edge is always returned, whereas Excel gives the edge
        /// that is named.
        /// </summary>
        public Border this[XlBordersIndex Index] => new Border(range);
    }

    /// <summary>The bottom edge of a range (the one edge the callers set).</summary>
    public class Border
    {
        readonly Range range;
        internal Border(Range range) { this.range = range; }

        public object LineStyle
        {
            set { BorderStyle b = Style(value); range.Format(k => k.Bottom = b, range.LastRow, range.LastRow); }
        }

        internal static BorderStyle Style(object value) => (XlLineStyle)value == XlLineStyle.xlDouble ? BorderStyle.Double : BorderStyle.Thin;
    }

    /// <summary>The window of a workbook: panes are frozen on its active sheet.</summary>
    public class Window
    {
        readonly Workbook wb;
        internal Window(Workbook wb) { this.wb = wb; }

        public int SplitRow { get; set; }
        public int SplitColumn { get; set; }

        public bool FreezePanes
        {
            set
            {
                // Setting false leaves existing panes frozen, whereas in Excel it unfreezes them.
                if (value)
                    wb.Book.GetSheetAt(wb.Active).CreateFreezePane(SplitColumn, SplitRow);
            }
        }
    }
}
