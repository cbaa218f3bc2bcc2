using System;
using System.Linq;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddIn
{
    public class ToGantt
    {
        private Excel.Workbook xlWorkbook;
        private Excel.Worksheet xlProjectsheet;
        private Excel.Worksheet xlGanttSheet;
        private Excel.ScrollBars xlButtons;
        private Excel.ChartObjects xlCharts;
        private DateTime MinDate;
        private DateTime MaxDate;
        private Int32 TotalRows;
        private frmProgress ProgressForm;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xlWorkbook">The actual Excel workbook system object</param>
        /// <param name="xlProjectsheet">The actual project Excel worksheet system object</param>
        /// <param name="ProgressForm">The Progress bar system object</param>
        public ToGantt(Excel.Workbook xlWorkbook, Excel.Worksheet xlProjectsheet, frmProgress ProgressForm)
        {
            this.xlWorkbook = xlWorkbook;
            this.xlProjectsheet = xlProjectsheet;
            this.ProgressForm = ProgressForm;
        }

        /// <summary>
        /// Build the Gantt chart sheet
        /// </summary>
        /// <param name="MinDate">The most recent minimum date of all cells with Start date in the project sheet</param>
        /// <param name="MaxDate">The most recent maximum date of all cells with Finish date in the project sheet</param>
        /// <param name="TotalRows">The most recent total rows of all cells of the projectsheet rows between notes topic and summary topic in the project sheet</param>
        public void Export(DateTime MinDate, DateTime MaxDate, Int32 TotalRows)
        {
            this.MinDate = MinDate;
            this.MaxDate = MaxDate;
            this.TotalRows = TotalRows;

            Create();
            Fill();
            Format();
        }

        /// <summary>
        /// Rebuild the Gantt chart sheet
        /// </summary>
        /// <param name="MinDate">The most recent minimum date of all cells with Start date in the project sheet</param>
        /// <param name="MaxDate">The most recent maximum date of all cells with Finish date in the project sheet</param>
        /// <param name="TotalRows">The most recent total rows of all cells of the projectsheet rows between notes topic and summary topic in the project sheet</param>
        public void Update(DateTime MinDate, DateTime MaxDate, Int32 TotalRows)
        {
            this.MinDate = MinDate;
            this.MaxDate = MaxDate;
            this.TotalRows = TotalRows;

            // Clear only works on a sheet made by an earlier Export on this same instance.
            Clear();
            Create();
            Fill();
            Format();
        }

        /// <summary>
        /// Create new worksheet for the Gantt sheet
        /// </summary>
        private void Create()
        {
            ProgressForm.SetStep();
            ProgressForm.SetStatus("Creating Gantt chart");

            // The sheet is inserted after the project sheet. Its name "Gantt Chart" is the one the
            // project-sheet formulas refer to, so renaming it breaks those links.
            xlGanttSheet = xlWorkbook.Worksheets.Add(Type.Missing, xlProjectsheet, Type.Missing, Type.Missing);
            xlGanttSheet.Name = "Gantt Chart";
            xlGanttSheet.Tab.ColorIndex = 3;
            xlButtons = xlGanttSheet.ScrollBars();
            xlCharts = xlGanttSheet.ChartObjects();

            Excel.Range xlRangeAll1 = xlGanttSheet.get_Range("A1", "A3");
            // The rows are fixed in height so the per-row scrollbars, placed at (Row + 3) * 11.25
            // points, line up with the chart bars and their task rows: the three header rows take
            // 45 points, where the plot area starts, and each task row 11.25.
            xlRangeAll1.RowHeight = 15;
            xlGanttSheet.get_Range("A4", "A" + (TotalRows + 3)).RowHeight = 11.25;
        }

        /// <summary>
        /// Fill in scrollbars and the number values and formulae needed to plot graph
        /// </summary>
        private void Fill()
        {
            ProgressForm.SetSubMax(TotalRows);

            // White font hides the helper numbers and formulas. Only the labels written later in
            // black stay visible.
            xlGanttSheet.Cells.Font.ColorIndex = 2;
            
            for (Int32 Row = 1; Row <= TotalRows; Row++)
            {
                ProgressForm.SetSubStep();
                ProgressForm.SetSubStatus("Processing row " + Row + " of " + TotalRows);

                Excel.Range xlRange1 = xlProjectsheet.get_Range("B" + (Row + 3), "B" + (Row + 3));
                DateTime DateStart = DateTime.FromOADate(Convert.ToDouble(xlRange1.Value2));

                Excel.Range xlRange2 = xlProjectsheet.get_Range("C" + (Row + 3), "C" + (Row + 3));
                DateTime DateFinish = DateTime.FromOADate(Convert.ToDouble(xlRange2.Value2));

                TimeSpan TimeSpan1 = DateFinish.Subtract(DateStart);
                Int32 Days = (Int32)Math.Ceiling(TimeSpan1.TotalDays);

                // Scrollbars and back-links are only made for rows with both dates after
                // SpreadsheetHelpers.MinimumDate. Empty cells convert to an OADate of 0, which would
                // otherwise give a bar at the very start of the date system.
                if (DateStart > SpreadsheetHelpers.MinimumDate && DateFinish > SpreadsheetHelpers.MinimumDate)
                {
                    // ---------------------------------------------------------------------
                    // The actual 2 scrollbars side by side
                    Excel.ScrollBar xlButton1 = xlButtons.Add(0, (Row + 3) * 11.25, 22.5, 11.25);
                    xlButton1.Height = 11.25;
                    xlButton1.Width = 22.5;
                    xlButton1.Max = 10000;
                    xlButton1.LinkedCell = "$L" + (Row + 3);
                    // Both scrollbars start at the midpoint of 0..10000, so a bar can be moved
                    // either way. Each is linked to a cell the formulas subtract 5000 from (L
                    // directly, J through the duration).
                    xlButton1.Value = 5000;

                    Excel.ScrollBar xlButton2 = xlButtons.Add(22.5, (Row + 3) * 11.25, 22.5, 11.25);
                    xlButton2.Height = 11.25;
                    xlButton2.Width = 22.5;
                    xlButton2.Max = 10000;
                    // The second scrollbar drives J, the Days column, so dragging it changes the
                    // duration directly. Once dragged, the value in J is measured from 5000, not
                    // from the computed day count.
                    xlButton2.LinkedCell = "$J" + (Row + 3);
                    xlButton2.Value = 5000;
                    // ---------------------------------------------------------------------
                }
                else
                    ((Excel.Range)xlGanttSheet.Cells[Row + 3, 12]).Value2 = 5000;


                // ---------------------------------------------------------------------
                // Fill in formulae columns and columns required to plot the chart
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 1]).Formula = "=Project!A" + (Row + 3);                               // Project Task
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 13]).Value2 = DateStart.ToOADate();                                   // Start
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 5]).Value2 = DateFinish.ToOADate();                                   // Finish
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 10]).Value2 = Days;                                                   // Days
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 4]).Formula = "=$J" + (Row + 3) + "+$L" + (Row + 3) + "-5000";        // Duration (adjusted)
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 2]).Formula = "=$M" + (Row + 3) + "-$L" + (Row + 3) + "+$P4";         // Start (adjusted)
                ((Excel.Range)xlGanttSheet.Cells[Row + 3, 6]).Formula = "=$B" + (Row + 3) + "+$D" + (Row + 3);                  // Finish (adjusted)

                // ------------------------------------------------------------------------
                // Place Gantt chart start and finish dates in the project sheet columns
                if (DateStart > SpreadsheetHelpers.MinimumDate && DateFinish > SpreadsheetHelpers.MinimumDate)
                {
                    ((Excel.Range)xlProjectsheet.Cells[(Row + 3), 2]).Formula = "='Gantt Chart'!$B$" + (Row + 3);               // Start Gantt
                    ((Excel.Range)xlProjectsheet.Cells[(Row + 3), 3]).Formula = "='Gantt Chart'!$F$" + (Row + 3);               // Finish Gantt
                }
            }
        }

        /// <summary>
        /// Fix the necessary formatting and points in chart
        /// </summary>
        private void Format()
        {
            String version = xlProjectsheet.Application.Version;
            // The major version number picks the layout branch. 12 and above get different chart
            // height and axis handling.
            Int16 ExcelVersionFix = Convert.ToInt16((version.Split('.'))[0]);
            ProgressForm.SetStatus("Formatting Gantt chart (1/2)");

            Excel.ChartObject ObjChart;
            // The chart height covers TotalRows plus header rows at 11.25 points each, the same
            // spacing used for the scrollbars.
            if (ExcelVersionFix >= 12)
                ObjChart = xlCharts.Add(45, 0, 1000, (TotalRows + 4) * 11.25);
            else
                ObjChart = xlCharts.Add(45, 0, 1000, (TotalRows + 4) * 11.25 + 11.25);    // extra 11.25 to cater for the missing axis in Excel 2003 and below that is in 2007

            Excel.Chart xlChart1 = ObjChart.Chart;
            Excel.Range xlRangeChart1 = null;

            xlChart1.ChartType = Excel.XlChartType.xlBarStacked;

            // Columns A..D give a category column plus three stacked series (B start, C, D
            // duration). Series 1, the start, is made transparent later so that only the duration
            // bar shows, offset by its start date.
            xlRangeChart1 = xlGanttSheet.get_Range("A1", "D" + (TotalRows + 3));
            xlChart1.SetSourceData(xlRangeChart1, Excel.XlRowCol.xlColumns);

            Excel.SeriesCollection xlSeriesCollection1 = (Excel.SeriesCollection)xlChart1.SeriesCollection();
            Excel.Series xlSeries1 = xlSeriesCollection1.Item(xlSeriesCollection1.Count);
            xlSeries1.XValues = xlGanttSheet.get_Range("A4", "A" + (TotalRows + 3));

            Excel.ChartGroup xlChartGroup1 = (Excel.ChartGroup)xlChart1.ChartGroups(1);
            xlChartGroup1.GapWidth = 50;

            xlChart1.ChartArea.Font.Size = 7;
            xlChart1.ChartArea.Font.Name = "Calibri";

            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary)).ReversePlotOrder = true;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MajorUnitIsAuto = false;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MinorUnitIsAuto = false;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MinimumScaleIsAuto = false;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MaximumScaleIsAuto = false;

            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MaximumScale = MaxDate.ToOADate() + 5;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MinimumScale = MinDate.ToOADate() - 5;

            // The tick spacing follows the plan length: weekly up to 180 days, four-weekly up to a
            // year, yearly beyond.
            Int32 Days = MaxDate.Subtract(MinDate).Days;
            if (Days <= 180)
                ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MajorUnit = 7;
            else if (Days > 180 && Days <= 365)
                ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MajorUnit = 28;
            else if (Days > 365)
                ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MajorUnit = 365;

            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).MinorUnit = 1;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).TickLabels.NumberFormat = "dd/mm/yy";
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).TickLabels.Orientation = Excel.XlTickLabelOrientation.xlTickLabelOrientationDownward;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary)).HasMinorGridlines = true;
            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary)).HasMajorGridlines = true;

            // Removing the first series' border and fill turns the start segment into invisible
            // padding in front of each task bar.
            xlSeriesCollection1.Item(1).Border.LineStyle = 0;
            xlSeriesCollection1.Item(1).Interior.ColorIndex = 0;

            xlChart1.Legend.Delete();

            // ---------------------------------------------------------------------
            ProgressForm.SetStatus("Formatting Gantt chart (2/2)");
            ProgressForm.SetSubMax(TotalRows);

            for (Int32 Row = 1; Row <= TotalRows; Row++)
            {
                ProgressForm.SetSubStep();
                ProgressForm.SetSubStatus("Processing row " + Row + " of " + TotalRows);

                Excel.Range xlRange1 = xlProjectsheet.get_Range("G" + (Row + 3), "G" + (Row + 3));
                // Point N of the last series is task row N+3, so its colour is copied from column
                // G of that same project row.
                Excel.Point xlPoint1 = (Excel.Point)xlSeries1.Points(Row);
                xlPoint1.Interior.Color = xlRange1.Interior.Color;
                xlPoint1.Border.ColorIndex = 1;
                xlPoint1.Border.LineStyle = Excel.XlLineStyle.xlContinuous;
            }

            // ----------------------------------------------------
            ((Excel.Range)xlGanttSheet.Cells[22, 14]).Formula = "=Today()";
            ((Excel.Range)xlGanttSheet.Cells[23, 14]).Formula = "=Today()";
            ((Excel.Range)xlGanttSheet.Cells[24, 14]).Formula = "=Today()";
            ((Excel.Range)xlGanttSheet.Cells[22, 15]).Value2 = 10;
            ((Excel.Range)xlGanttSheet.Cells[23, 15]).Value2 = 0;
            ((Excel.Range)xlGanttSheet.Cells[24, 15]).Value2 = 100;

            Excel.Range xlRange2 = xlGanttSheet.get_Range("O23", "O24");
            Excel.Range xlRange3 = xlGanttSheet.get_Range("N23", "N24");

            // The new series is the fourth: three come from A..D. The hardcoded index 4 depends on
            // that count.
            xlSeriesCollection1.NewSeries().Name = "Dateline";
            xlSeriesCollection1.Item(4).XValues = xlRange3;
            xlSeriesCollection1.Item(4).Values = xlRange2;
            xlSeriesCollection1.Item(4).ChartType = Excel.XlChartType.xlXYScatterSmooth;

            ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlSecondary)).MaximumScale = 100;

            xlSeriesCollection1.Item(4).Border.ColorIndex = 3;
            xlSeriesCollection1.Item(4).Border.Weight = 1;

            // ----------------------------------------------------
            ((Excel.Range)xlGanttSheet.Cells[3, 1]).Value2 = " start    due";
            ((Excel.Range)xlGanttSheet.Cells[3, 1]).Font.Size = 8;
            ((Excel.Range)xlGanttSheet.Cells[3, 1]).Font.ColorIndex = 1;
            ((Excel.Range)xlGanttSheet.Cells[1, 1]).Value2 = "         all";
            ((Excel.Range)xlGanttSheet.Cells[1, 1]).Font.Size = 8;
            ((Excel.Range)xlGanttSheet.Cells[1, 1]).Font.ColorIndex = 1;

            // This scrollbar is linked to P4, which every row's start formula adds, so it shifts
            // the whole plan at once. 5000 is neutral.
            Excel.ScrollBar xlButton1 = xlButtons.Add(0, 15, 22.5, 11.25);
            xlButton1.Height = 15;
            xlButton1.Width = 45;
            xlButton1.Max = 10000;
            xlButton1.Value = 5000;
            xlButton1.LinkedCell = "$P$4";

            if (ExcelVersionFix >= 12)
            {
                // This section is only for Excel 2007 and above
                xlChart1.PlotArea.Top = 45;

                // Has to go at the end: removes the redundant second Y axis present in Excel 2003 and below, but is part of the chart (therefore aligning picture and scrollbars in 2007 with respect to 2003)
                Excel.Axis xlAxisValue2 = (Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlSecondary);
                xlAxisValue2.Delete();
            }
            else
            {
                Excel.Axis xlAxisCategory2 = (Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlSecondary);
                Excel.Axis xlAxisValue2 = (Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlSecondary);

                Excel.Axis xlAxisCategory1 = (Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary);
                Excel.Axis xlAxisValue1 = (Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary);

                // The primary axis crossing is moved to maximum before the secondary axes are
                // deleted, then reset to automatic. This keeps the category axis in place through
                // the deletion.
                xlAxisCategory1.Crosses = Excel.XlAxisCrosses.xlAxisCrossesMaximum;

                xlAxisCategory2.Delete();
                xlAxisValue2.Delete();

                xlAxisCategory1.Crosses = Excel.XlAxisCrosses.xlAxisCrossesAutomatic;

                ((Excel.Axis)xlChart1.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary)).TickLabelSpacing = 1;
            }
        }

        // ------------------------------------------------------------------------
        // ------------------------------------------------------------------------
        // ------------------------------------------------------------------------
        /// <summary>
        /// Delete worksheet prior to rebuilding it during Update()
        /// </summary>
        private void Clear()
        {
            // The sheet is deleted before Create adds a new one with the same name, which would
            // otherwise clash.
            xlGanttSheet.Delete();
        }
    }
}
