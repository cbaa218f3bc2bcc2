// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel). Excel cannot run on this
// machine and no registry here serves the assembly. This keeps workbooks, sheets and cells in
// memory, with only the members that the add-in calls; charts, fonts, borders and the like are
// plain holders. A workbook closed with its changes saved is written to <Name>.xml in the current
// folder, in Excel's XML Spreadsheet 2003 format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    public enum Constants { xlLeft = -4131, xlRight = -4152 }
    public enum XlSummaryRow { xlSummaryAbove = 0, xlSummaryBelow = 1 }
    public enum XlDirection { xlUp = -4162 }
    public enum XlFormatConditionType { xlCellValue = 1 }
    public enum XlFormatConditionOperator { xlEqual = 3 }
    public enum XlChartType { xlBarStacked = 58, xlXYScatterSmooth = 72 }
    public enum XlRowCol { xlColumns = 2 }
    public enum XlAxisType { xlCategory = 1, xlValue = 2 }
    public enum XlAxisGroup { xlPrimary = 1, xlSecondary = 2 }
    public enum XlTickLabelOrientation { xlTickLabelOrientationDownward = -4170 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlAxisCrosses { xlAxisCrossesAutomatic = -4105, xlAxisCrossesMaximum = 2 }

    public class Application
    {
        public bool Visible;
        public bool DisplayAlerts = true;
        public string Version = "16.0";
        public Workbooks Workbooks;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }
    }

    public class Workbooks
    {
        private Application application;
        private int count;

        public Workbooks(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// A new workbook, Book1, Book2 and so on, with Excel's three default sheets.
        /// </summary>
        public Workbook Add(object Template)
        {
            // Template is ignored; Excel would base the workbook on the template file or sheet
            // type it names.
            Workbook workbook = new Workbook(application, "Book" + (++count));
            for (int i = 0; i < 3; i++)
            {
                workbook.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            return workbook;
        }
    }

    public class Workbook
    {
        public Application Application;
        public string Name;
        public Sheets Sheets;
        public Sheets Worksheets { get { return Sheets; } }

        public Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
            Sheets = new Sheets(this);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            // Filename and RouteWorkbook are ignored and the file always goes to Name.xml in the
            // current folder; Excel saves under Filename when one is given.
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                Save(Name + ".xml");
            }
        }

        /// <summary>
        /// Writes each sheet's values and formulas, formulas in R1C1 form as the format wants.
        /// </summary>
        private void Save(string fileName)
        {
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter xml = XmlWriter.Create(fileName, settings))
            {
                xml.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                xml.WriteStartElement("Workbook", ss);
                xml.WriteAttributeString("xmlns", "ss", null, ss);
                foreach (Worksheet sheet in Sheets.List)
                {
                    xml.WriteStartElement("Worksheet", ss);
                    xml.WriteAttributeString("Name", ss, sheet.Name);
                    xml.WriteStartElement("Table", ss);
                    foreach (IGrouping<int, KeyValuePair<Tuple<int, int>, Cell>> row in sheet.CellStore.OrderBy(c => c.Key).GroupBy(c => c.Key.Item1))
                    {
                        xml.WriteStartElement("Row", ss);
                        xml.WriteAttributeString("Index", ss, row.Key.ToString());
                        foreach (KeyValuePair<Tuple<int, int>, Cell> cell in row)
                        {
                            xml.WriteStartElement("Cell", ss);
                            xml.WriteAttributeString("Index", ss, cell.Key.Item2.ToString());
                            if (cell.Value.Formula != null)
                            {
                                // Each A1 reference, with or without $, becomes an absolute RnCm
                                // one, so =B2*2 is written as =R2C2*2, where Excel writes relative
                                // references as offsets such as R[-1]C. Text preceded by a letter
                                // or underscore, or followed by "(", is left alone.
                                xml.WriteAttributeString("Formula", ss, Regex.Replace(cell.Value.Formula,
                                    @"(?<![A-Za-z_])\$?([A-Z]{1,3})\$?(\d+)(?![\d(])",
                                    m => "R" + m.Groups[2].Value + "C" + Range.ColumnNumber(m.Groups[1].Value)));
                            }
                            if (cell.Value.Value != null)
                            {
                                xml.WriteStartElement("Data", ss);
                                xml.WriteAttributeString("Type", ss, cell.Value.Value is string ? "String" : "Number");
                                xml.WriteString(Convert.ToString(cell.Value.Value, CultureInfo.InvariantCulture));
                                xml.WriteEndElement();
                            }
                            xml.WriteEndElement();
                        }
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
        }
    }

    public class Sheets
    {
        internal List<Worksheet> List = new List<Worksheet>();
        private Workbook workbook;
        private int count;

        public Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count { get { return List.Count; } }
        /// <summary>
        /// Only a number works: Excel also takes a sheet's name, which Convert.ToInt32 rejects with
        /// a FormatException.
        /// </summary>
        public Worksheet this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }

        /// <summary>
        /// A new sheet, SheetN, placed before Before or after After, or last when neither is given.
        /// </summary>
        public Worksheet Add(object Before, object After, object Count, object Type)
        {
            // Count and Type are ignored, so one worksheet is added per call; given neither Before
            // nor After, Excel places the sheet before the active sheet instead of last.
            Worksheet sheet = new Worksheet(workbook, "Sheet" + (++count));
            int place = List.Count;
            if (Before is Worksheet)
            {
                place = List.IndexOf((Worksheet)Before);
            }
            else if (After is Worksheet)
            {
                place = List.IndexOf((Worksheet)After) + 1;
            }
            List.Insert(place, sheet);
            return sheet;
        }
    }

    internal class Cell
    {
        public object Value;
        public string Formula;
        public Interior Interior = new Interior();
        public Font Font = new Font();
        public Comment Comment;
    }

    public class Worksheet
    {
        internal Dictionary<Tuple<int, int>, Cell> CellStore = new Dictionary<Tuple<int, int>, Cell>();
        internal Dictionary<int, int> OutlineLevels = new Dictionary<int, int>();
        internal Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        private Workbook workbook;
        private string name;
        private ScrollBars scrollBars;
        private ChartObjects chartObjects = new ChartObjects();
        public Tab Tab = new Tab();
        public Outline Outline = new Outline();

        public Worksheet(Workbook workbook, string name)
        {
            this.workbook = workbook;
            this.name = name;
            scrollBars = new ScrollBars(this);
        }

        /// <summary>
        /// As in Excel, two sheets of one workbook cannot share a name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Only a duplicate is refused; Excel also rejects names longer than 31 characters
                // or containing characters such as / ? * [ ], and throws a COMException rather
                // than this exception.
                if (workbook.Sheets.List.Any(sheet => sheet != this && string.Equals(sheet.name, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException("Cannot rename a sheet to the same name as another sheet.");
                }
                name = value;
            }
        }

        public Application Application { get { return workbook.Application; } }
        public Range Cells { get { return new Range(this, 1, 1, Range.MaxRow, Range.MaxColumn, false); } }
        public Range Rows { get { return new Range(this, 1, 1, Range.MaxRow, Range.MaxColumn, true); } }

        /// <summary>
        /// Takes "A4", "$P$4" or "5:7", and a second corner or Type.Missing.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            // A single string such as "A1:B2", a column span such as "A:C" or a defined name
            // throws ArgumentException here, and a Range given as Cell2 counts as missing; Excel
            // accepts all of them.
            Match rows = Regex.Match((string)Cell1, @"^(\d+):(\d+)$");
            if (rows.Success)
            {
                return new Range(this, int.Parse(rows.Groups[1].Value), 1, int.Parse(rows.Groups[2].Value), Range.MaxColumn, true);
            }
            int[] first = Corner((string)Cell1);
            int[] second = Cell2 is string ? Corner((string)Cell2) : first;
            return new Range(this, Math.Min(first[0], second[0]), Math.Min(first[1], second[1]),
                Math.Max(first[0], second[0]), Math.Max(first[1], second[1]), false);
        }

        private static int[] Corner(string reference)
        {
            Match match = Regex.Match(reference, @"^\$?([A-Z]+)\$?(\d+)$");
            if (!match.Success || int.Parse(match.Groups[2].Value) < 1)
            {
                throw new ArgumentException("Not a cell reference: " + reference);
            }
            return new int[] { int.Parse(match.Groups[2].Value), Range.ColumnNumber(match.Groups[1].Value) };
        }

        public void Select(object Replace)
        {
        }

        public void Delete()
        {
            // Removes the sheet at once, even the last one; Excel asks first while DisplayAlerts
            // is true and will not delete the last visible sheet.
            workbook.Sheets.List.Remove(this);
        }

        public ScrollBars ScrollBars()
        {
            return scrollBars;
        }

        public ChartObjects ChartObjects()
        {
            return chartObjects;
        }
    }

    /// <summary>
    /// A block of cells, or of rows, on one sheet. Values, formulas, comments, fonts and fills of a
    /// single cell are kept with that cell; those of a larger block are plain holders.
    /// </summary>
    public class Range
    {
        public const int MaxRow = 1048576;
        public const int MaxColumn = 16384;
        private Worksheet sheet;
        private int row1, column1, row2, column2;
        private bool rows;
        private Interior interior = new Interior();
        private Font font = new Font();
        public Borders Borders = new Borders();
        public object ColumnWidth;
        public object NumberFormat;
        public object HorizontalAlignment;
        public FormatConditions FormatConditions = new FormatConditions();

        public Range(Worksheet sheet, int row1, int column1, int row2, int column2, bool rows)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
            this.rows = rows;
        }

        public static int ColumnNumber(string letters)
        {
            return letters.Aggregate(0, (number, letter) => number * 26 + letter - 'A' + 1);
        }

        /// <summary>
        /// On cells, [row, column] with the column as a number or letters; on rows, [row].
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int row = row1 + Convert.ToInt32(RowIndex) - 1;
                if (rows)
                {
                    return new Range(sheet, row, column1, row, column2, true);
                }
                int column = column1 - 1 + (ColumnIndex is string ? ColumnNumber((string)ColumnIndex) : Convert.ToInt32(ColumnIndex));
                return new Range(sheet, row, column, row, column, false);
            }
        }

        public Range Cells { get { return new Range(sheet, row1, column1, row2, column2, false); } }
        public Range Rows { get { return new Range(sheet, row1, column1, row2, column2, true); } }

        internal int ColumnCount { get { return column2 - column1 + 1; } }
        private bool IsCell { get { return row1 == row2 && column1 == column2; } }

        private Cell StoredCell
        {
            get
            {
                Cell cell;
                sheet.CellStore.TryGetValue(Tuple.Create(row1, column1), out cell);
                return cell;
            }
        }

        private Cell FirstCell
        {
            get
            {
                Tuple<int, int> key = Tuple.Create(row1, column1);
                Cell cell;
                if (!sheet.CellStore.TryGetValue(key, out cell))
                {
                    cell = new Cell();
                    sheet.CellStore.Add(key, cell);
                }
                return cell;
            }
        }

        /// <summary>
        /// The first cell's value: dates as OLE date numbers, other numbers as double, text as
        /// text, an empty cell or one given "" as null. Writing a value replaces a formula.
        /// </summary>
        public object Value2
        {
            // A block reads and writes only its top-left cell; Excel reads a block as a
            // two-dimensional array and writes one value into every cell.
            get { return StoredCell == null ? null : StoredCell.Value; }
            set
            {
                object stored = value;
                if ("".Equals(value))
                {
                    stored = null;
                }
                else if (value is DateTime)
                {
                    stored = ((DateTime)value).ToOADate();
                }
                else if (value != null && !(value is string) && !(value is bool))
                {
                    stored = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                FirstCell.Value = stored;
                FirstCell.Formula = null;
            }
        }

        /// <summary>
        /// Kept as text and not computed; the cell's value stays the last one written.
        /// </summary>
        public object Formula
        {
            get { return (StoredCell == null ? null : StoredCell.Formula) ?? Convert.ToString(Value2, CultureInfo.InvariantCulture); }
            set { FirstCell.Formula = (string)value; }
        }

        /// <summary>
        /// Kept for each row; a row never given a height has Excel's default of 15 points.
        /// </summary>
        public object RowHeight
        {
            get
            {
                double height;
                // A block of rows reports its first row's height; Excel gives null when their
                // heights differ.
                return sheet.RowHeights.TryGetValue(row1, out height) ? height : 15.0;
            }
            set
            {
                for (int row = row1; row <= row2; row++)
                {
                    sheet.RowHeights[row] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
        }

        public Interior Interior { get { return IsCell ? FirstCell.Interior : interior; } }
        public Font Font { get { return IsCell ? FirstCell.Font : font; } }
        public Comment Comment { get { return StoredCell == null ? null : StoredCell.Comment; } }

        /// <summary>
        /// 1 for a row in no group, one more for each group around it.
        /// </summary>
        public object OutlineLevel
        {
            get
            {
                int level;
                sheet.OutlineLevels.TryGetValue(row1, out level);
                return level + 1;
            }
        }

        public Comment AddComment(object Text)
        {
            FirstCell.Comment = new Comment((string)Text);
            return FirstCell.Comment;
        }

        public object Group(object Start, object End, object By, object Periods)
        {
            ChangeOutline(1);
            return true;
        }

        /// <summary>
        /// As in Excel, ungrouping rows that are in no group fails.
        /// </summary>
        public object Ungroup()
        {
            if (Enumerable.Range(row1, row2 - row1 + 1).All(row => !sheet.OutlineLevels.ContainsKey(row) || sheet.OutlineLevels[row] == 0))
            {
                throw new InvalidOperationException("Ungroup method of Range class failed");
            }
            ChangeOutline(-1);
            return true;
        }

        private void ChangeOutline(int step)
        {
            for (int row = row1; row <= row2; row++)
            {
                int level;
                sheet.OutlineLevels.TryGetValue(row, out level);
                sheet.OutlineLevels[row] = Math.Max(0, level + step);
            }
        }

        /// <summary>
        /// Empties the block's cells of values and formulas and keeps their formats.
        /// </summary>
        public object ClearContents()
        {
            foreach (Cell cell in sheet.CellStore.Where(c => c.Key.Item1 >= row1 && c.Key.Item1 <= row2 && c.Key.Item2 >= column1 && c.Key.Item2 <= column2).Select(c => c.Value))
            {
                cell.Value = null;
                cell.Formula = null;
            }
            return true;
        }

        /// <summary>
        /// Removes the block's cells and moves the cells below it, in the same columns, up.
        /// </summary>
        public object Delete(object Shift)
        {
            int height = row2 - row1 + 1;
            // Shift is ignored and cells always move up within the block's columns: deleting rows
            // 5 to 7 (height 3) moves a cell at row 9 to row 6. RowHeights and OutlineLevels keep
            // their row numbers, while Excel moves them with the rows.
            foreach (Tuple<int, int> key in sheet.CellStore.Keys.Where(k => k.Item2 >= column1 && k.Item2 <= column2 && k.Item1 >= row1).OrderBy(k => k.Item1).ToList())
            {
                Cell cell = sheet.CellStore[key];
                sheet.CellStore.Remove(key);
                if (key.Item1 > row2)
                {
                    sheet.CellStore.Add(Tuple.Create(key.Item1 - height, key.Item2), cell);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Setting ColorIndex takes the colour from Excel's default 56-colour palette, so Color reads
    /// back its RGB value (red in the low byte).
    /// </summary>
    public class Interior
    {
        private static readonly string[] Palette = (
            "000000 FFFFFF FF0000 00FF00 0000FF FFFF00 FF00FF 00FFFF 800000 008000 000080 808000 800080 008080 C0C0C0 808080 " +
            "9999FF 993366 FFFFCC CCFFFF 660066 FF8080 0066CC CCCCFF 000080 FF00FF FFFF00 00FFFF 800080 800000 008080 " +
            "0000FF 00CCFF CCFFFF CCFFCC FFFF99 99CCFF FF99CC CC99FF FFCC99 3366FF 33CCCC 99CC00 FFCC00 FF9900 FF6600 " +
            "666699 969696 003366 339966 003300 333300 993300 993366 333399 333333").Split(' ');
        private object colorIndex = -4142;
        public object Color = 16777215.0;

        public object ColorIndex
        {
            get { return colorIndex; }
            set
            {
                colorIndex = value;
                int index = Convert.ToInt32(value);
                if (index >= 1 && index <= 56)
                {
                    int rgb = Convert.ToInt32(Palette[index - 1], 16);
                    Color = (double)((rgb >> 16) + (rgb & 0xFF00) + ((rgb & 0xFF) << 16));
                }
            }
        }
    }

    public class Font
    {
        public object Bold;
        public object ColorIndex;
        public object Size;
        public object FontStyle;
        public object Name;
    }

    public class Borders
    {
        public object LineStyle;
    }

    public class Border
    {
        public object LineStyle;
        public object ColorIndex;
        public object Weight;
    }

    public class Comment
    {
        private string text;
        public Shape Shape = new Shape();

        public Comment(string text)
        {
            this.text = text;
        }

        public string Text()
        {
            return text;
        }
    }

    public class Shape
    {
        public TextFrame TextFrame = new TextFrame();
    }

    public class TextFrame
    {
        public bool AutoSize;
    }

    public class FormatConditions
    {
        public FormatCondition Add(XlFormatConditionType Type, object Operator, object Formula1, object Formula2)
        {
            // Nothing is kept and the arguments are ignored; Excel adds the condition to the
            // range.
            return new FormatCondition();
        }
    }

    public class FormatCondition
    {
        public Interior Interior = new Interior();
    }

    public class Tab
    {
        public object Color;
        public object ColorIndex;
    }

    public class Outline
    {
        public XlSummaryRow SummaryRow;
        public bool AutomaticStyles;
    }

    public class ScrollBars : List<ScrollBar>
    {
        private Worksheet sheet;

        public ScrollBars(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public ScrollBar Add(double Left, double Top, double Width, double Height)
        {
            // Left, Width and Height are ignored; Excel places and sizes the scrollbar with them.
            ScrollBar scrollBar = new ScrollBar(sheet);
            scrollBar.Top = Top;
            Add(scrollBar);
            return scrollBar;
        }
    }

    /// <summary>
    /// As in Excel, the scrollbar's value is written into its linked cell.
    /// </summary>
    public class ScrollBar
    {
        private Worksheet sheet;
        private string linkedCell;
        private double value;
        public double Top;
        public double Height;
        public double Width;
        public double Max;

        public ScrollBar(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public string LinkedCell
        {
            get { return linkedCell; }
            set { linkedCell = value; WriteLinkedCell(); }
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; WriteLinkedCell(); }
        }

        private void WriteLinkedCell()
        {
            if (linkedCell != null)
            {
                sheet.get_Range(linkedCell, Type.Missing).Value2 = value;
            }
        }
    }

    public class ChartObjects
    {
        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            // The arguments are ignored and the chart is not kept here; Excel adds it to the
            // sheet's charts.
            return new ChartObject();
        }
    }

    public class ChartObject
    {
        public Chart Chart = new Chart();
    }

    public class Chart
    {
        private SeriesCollection series = new SeriesCollection();
        private Dictionary<Tuple<XlAxisType, XlAxisGroup>, Axis> axes = new Dictionary<Tuple<XlAxisType, XlAxisGroup>, Axis>();
        public XlChartType ChartType;
        public ChartArea ChartArea = new ChartArea();
        public Legend Legend = new Legend();
        public PlotArea PlotArea = new PlotArea();

        /// <summary>
        /// By columns, the first column of the range gives the categories and each further column
        /// one series.
        /// </summary>
        public void SetSourceData(Range Source, object PlotBy)
        {
            // PlotBy is ignored and each series keeps null Values, XValues and Name, which Excel
            // fills from the range; columns A to D give three series.
            series.Clear();
            for (int column = 2; column <= Source.ColumnCount; column++)
            {
                series.NewSeries();
            }
        }

        public SeriesCollection SeriesCollection()
        {
            return series;
        }

        public ChartGroup ChartGroups(object Index)
        {
            // A new group on each call, so GapWidth set on it is lost; Excel returns the chart's
            // own group.
            return new ChartGroup();
        }

        public Axis Axes(XlAxisType Type, XlAxisGroup AxisGroup)
        {
            Tuple<XlAxisType, XlAxisGroup> key = Tuple.Create(Type, AxisGroup);
            if (!axes.ContainsKey(key))
            {
                axes.Add(key, new Axis());
            }
            return axes[key];
        }
    }

    public class SeriesCollection : List<Series>
    {
        public Series Item(object Index)
        {
            return this[Convert.ToInt32(Index) - 1];
        }

        public Series NewSeries()
        {
            Series series = new Series();
            Add(series);
            return series;
        }
    }

    public class Series
    {
        public object XValues;
        public object Values;
        public string Name;
        public XlChartType ChartType;
        public Border Border = new Border();
        public Interior Interior = new Interior();

        public Point Points(object Index)
        {
            // A new point on each call, so its formatting is lost; Excel returns the series' own
            // point.
            return new Point();
        }
    }

    public class Point
    {
        public Interior Interior = new Interior();
        public Border Border = new Border();
    }

    public class ChartGroup
    {
        public object GapWidth;
    }

    public class ChartArea
    {
        public Font Font = new Font();
    }

    public class Legend
    {
        public void Delete()
        {
        }
    }

    public class PlotArea
    {
        public double Top;
    }

    public class Axis
    {
        public bool ReversePlotOrder;
        public bool MajorUnitIsAuto;
        public bool MinorUnitIsAuto;
        public bool MinimumScaleIsAuto;
        public bool MaximumScaleIsAuto;
        public double MaximumScale;
        public double MinimumScale;
        public double MajorUnit;
        public double MinorUnit;
        public bool HasMinorGridlines;
        public bool HasMajorGridlines;
        public XlAxisCrosses Crosses;
        public object TickLabelSpacing;
        public TickLabels TickLabels = new TickLabels();

        public void Delete()
        {
        }
    }

    public class TickLabels
    {
        public object NumberFormat;
        public XlTickLabelOrientation Orientation;
    }
}
