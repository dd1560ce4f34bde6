// Stand-in for Syncfusion.XlsIO, a paid spreadsheet library that no registry serves here.
// A workbook is comma-separated text: one sheet, a grid of cell texts, read and written by CsvHelper.
// Styles, fonts, borders, widths, autofit and comments only hold what is set: CSV keeps no formatting.
using CsvHelper;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel2013 }
    public enum ExcelKnownColors { White }
    public enum ExcelBordersIndex { EdgeLeft, EdgeTop, EdgeBottom, EdgeRight }
    public enum ExcelLineStyle { Thin }
    public enum ExcelVAlign { VAlignCenter }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        IList<IWorksheet> Worksheets { get; }
        IStyles Styles { get; }
        IFont CreateFont();
        void SaveAs(Stream stream, string separator);
        void Close();
    }

    public interface IWorksheet
    {
        IRange Range { get; }
        IRange UsedRange { get; }
        IRange[] Columns { get; }
    }

    public interface IRange
    {
        IRange this[string name] { get; }
        string Value { get; set; }
        string Text { get; set; }
        string Address { get; }
        bool IsBlank { get; }
        int LastRow { get; }
        IStyle CellStyle { get; set; }
        double ColumnWidth { get; set; }
        ICommentShape Comment { get; }
        void AutofitRows();
        void AutofitColumns();
    }

    public interface ICommentShape
    {
        string Text { get; }
        IRichTextString RichText { get; }
        void Remove();
    }

    public interface IRichTextString
    {
        void SetFont(int startIndex, int endIndex, IFont font);
    }

    public interface IStyles
    {
        IStyle Add(string name);
    }

    public interface IStyle
    {
        ExcelKnownColors ColorIndex { get; set; }
        IBorders Borders { get; }
        IFont Font { get; }
        bool WrapText { get; set; }
        ExcelVAlign VerticalAlignment { get; set; }
    }

    public interface IBorders
    {
        IBorder this[ExcelBordersIndex index] { get; }
    }

    public interface IBorder
    {
        ExcelLineStyle LineStyle { get; set; }
    }

    public interface IFont
    {
        string FontName { get; set; }
        double Size { get; set; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        /// <summary>
        /// Disposing does nothing here, whereas Syncfusion's engine releases its application and
        /// workbooks.
        /// </summary>
        public void Dispose() { }
    }

    internal class Application : IApplication
    {
        public ExcelVersion DefaultVersion { get; set; }
        public IWorkbooks Workbooks { get; } = new Workbooks();
    }

    internal class Workbooks : IWorkbooks
    {
        /// <summary>
        /// This stub reads any stream as comma-separated text into a single sheet, whereas
        /// Syncfusion's Open reads workbook files such as .xlsx.
        /// </summary>
        public IWorkbook Open(Stream stream)
        {
            var cells = new List<List<string>>();
            var options = new CsvReaderOptions { Separator = ',', HasHeader = false, SkipEmptyLines = false };
            using (var reader = CsvReader.Create(stream, options, true))
            {
                while (reader.Read())
                {
                    cells.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetString).ToList());
                }
            }
            return new Workbook(new Worksheet(cells));
        }
    }

    internal class Workbook : IWorkbook
    {
        private readonly Worksheet _sheet;

        public Workbook(Worksheet sheet)
        {
            _sheet = sheet;
            Worksheets = new IWorksheet[] { sheet };
        }

        public IList<IWorksheet> Worksheets { get; }
        public IStyles Styles { get; } = new Styles();

        public IFont CreateFont() => new Font();

        public void SaveAs(Stream stream, string separator)
        {
            using (var writer = CsvWriter.Create(stream, new CsvWriterOptions { Separator = separator[0] }, true))
            {
                int lastRow = _sheet.LastRow, lastColumn = _sheet.LastColumn;
                for (int row = 1; row <= lastRow; row++)
                {
                    for (int column = 1; column <= lastColumn; column++)
                    {
                        writer.WriteField(_sheet.Get(row, column));
                    }
                    writer.EndRecord();
                }
            }
        }

        /// <summary>
        /// Closing does nothing here, whereas Syncfusion's Close closes the workbook and frees what
        /// it holds.
        /// </summary>
        public void Close() { }
    }

    internal class Worksheet : IWorksheet
    {
        private readonly List<List<string>> _cells;

        public Worksheet(List<List<string>> cells)
        {
            _cells = cells;
        }

        public int LastRow => _cells.FindLastIndex(line => line.Any(text => text != "")) + 1;
        public int LastColumn => _cells.Select(line => line.FindLastIndex(text => text != "") + 1).DefaultIfEmpty().Max();

        public IRange Range => UsedRange;
        /// <summary>
        /// Here the used range always starts at A1, even when the first filled cell lies lower or
        /// further right, whereas Syncfusion's used range starts at the first used cell.
        /// </summary>
        public IRange UsedRange => new Range(this, 1, 1, LastRow, LastColumn);
        public IRange[] Columns
        {
            get
            {
                int lastRow = LastRow;
                return Enumerable.Range(1, LastColumn).Select(column => new Range(this, 1, column, lastRow, column)).ToArray();
            }
        }

        public string Get(int row, int column)
        {
            return row <= _cells.Count && column <= _cells[row - 1].Count ? _cells[row - 1][column - 1] : "";
        }

        public void Set(int row, int column, string text)
        {
            while (_cells.Count < row)
            {
                _cells.Add(new List<string>());
            }
            var line = _cells[row - 1];
            while (line.Count < column)
            {
                line.Add("");
            }
            line[column - 1] = text ?? "";
        }
    }

    /// <summary>
    /// A block of cells from (row, column) to (lastRow, lastColumn), 1-based; a cell is a block of one.
    /// </summary>
    internal class Range : IRange
    {
        private readonly Worksheet _sheet;
        private readonly int _row, _column, _lastRow, _lastColumn;

        public Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
        }

        /// <summary>A cell by its A1-style name, such as "S2".</summary>
        public IRange this[string name]
        {
            get
            {
                var letters = name.TakeWhile(char.IsLetter).ToArray();
                var column = letters.Aggregate(0, (sum, letter) => sum * 26 + char.ToUpperInvariant(letter) - 'A' + 1);
                var row = int.Parse(name.Substring(letters.Length));
                return new Range(_sheet, row, column, row, column);
            }
        }

        public string Value
        {
            get => _sheet.Get(_row, _column);
            set => _sheet.Set(_row, _column, value);
        }

        public string Text
        {
            get => Value;
            set => Value = value;
        }

        public string Address
        {
            get
            {
                var letters = "";
                for (int column = _column; column > 0; column = (column - 1) / 26)
                {
                    letters = (char)('A' + (column - 1) % 26) + letters;
                }
                return letters + _row;
            }
        }

        public bool IsBlank => Enumerable.Range(_row, _lastRow - _row + 1)
            .All(row => Enumerable.Range(_column, _lastColumn - _column + 1).All(column => _sheet.Get(row, column) == ""));

        public int LastRow => _lastRow;
        public IStyle CellStyle { get; set; } = new Style();
        public double ColumnWidth { get; set; }
        public ICommentShape Comment => null;

        public void AutofitRows() { }
        public void AutofitColumns() { }
    }

    internal class Styles : IStyles
    {
        private readonly Dictionary<string, IStyle> _named = new Dictionary<string, IStyle>();

        public IStyle Add(string name)
        {
            var style = new Style();
            _named.Add(name, style);
            return style;
        }
    }

    internal class Style : IStyle
    {
        public ExcelKnownColors ColorIndex { get; set; }
        public IBorders Borders { get; } = new Borders();
        public IFont Font { get; } = new Font();
        public bool WrapText { get; set; }
        public ExcelVAlign VerticalAlignment { get; set; }
    }

    internal class Borders : IBorders
    {
        private readonly Dictionary<ExcelBordersIndex, IBorder> _edges = new Dictionary<ExcelBordersIndex, IBorder>();

        public IBorder this[ExcelBordersIndex index] => _edges.TryGetValue(index, out var border) ? border : _edges[index] = new Border();
    }

    internal class Border : IBorder
    {
        public ExcelLineStyle LineStyle { get; set; }
    }

    internal class Font : IFont
    {
        public string FontName { get; set; }
        public double Size { get; set; }
    }
}
