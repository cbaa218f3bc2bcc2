/*
 * Builds an Excel worksheet named Project from a MindManager map, and can rebuild that sheet
 * later. Export starts Excel, lays out the headers and column widths, then fills and formats the
 * sheet. Update reuses the same sheet, so Export must have run first, and it runs Clear before
 * Fill so the old outline groups and rows are gone first. Fill walks the topic tree recursively
 * and writes one row per unfiltered topic from sheet row 4 down, grouping the rows beneath each
 * topic. It records TotalRows and the date span that Clear, Format and AllowGantt rely on, while
 * the colours in Resources carry over between fills of the same instance.
 */
using System;
using System.Collections;
using EXCEL = Microsoft.Office.Interop.Excel;
using MINDJET = Mindjet.MindManager.Interop;

namespace AddIn
{

    public class ToProjectsheet
    {

        /// <summary>
        /// True only after a Fill that found both a start date and a due date above
        /// SpreadsheetHelpers.MinimumDate; it starts as false.
        /// </summary>
        public bool AllowGantt = new bool();
        /// <summary>
        /// Number of data rows the last Fill wrote; the data sit on sheet rows 4 to TotalRows + 3,
        /// and Clear and Format size their ranges from it.
        /// </summary>
        public int TotalRows = new int();
        /// <summary>
        /// Earliest start date and latest due date seen by the last Fill; DateTime.MinValue means
        /// no such date was found.
        /// </summary>
        public DateTime minDate = new DateTime();
        public DateTime maxDate = new DateTime();
        /// <summary>
        /// Maps a resource tag to the interior colour it was first given, so every row with that
        /// tag shares one colour; Fill never empties it.
        /// </summary>
        public Hashtable Resources = new Hashtable();
        public EXCEL.Workbook xlWorkbook = null;
        public EXCEL.Application xlApplication = null;
        /// <summary>
        /// The single Project sheet, set by Create; Update, Clear and Fill assume it is already
        /// set.
        /// </summary>
        public EXCEL.Worksheet xlProjectsheet = null;

        private MINDJET.Document mmDocument;
        /// <summary>
        /// Ranges grouped during the last Fill; Clear ungroups each one before the next Fill.
        /// </summary>
        private ArrayList OutlineRanges = new ArrayList();
        private frmProgress ProgressForm = null;

        ////////////////// BUILD PROJECTSHEET /////////////////////
        public ToProjectsheet(MINDJET.Document mmDocument, frmProgress ProgressForm)
        {
            this.mmDocument = mmDocument;
            this.ProgressForm = ProgressForm;
        }

        public void Export()
        {
            this.Create();
            this.Fill();
            this.Format();
        }

        public void Update()
        {
            // Clear must run before Fill, because it ungroups the old outline ranges and deletes
            // the old rows that Fill would otherwise overwrite only in part.
            xlProjectsheet.Select(true);
            this.Clear();
            this.Fill();
            this.Format();
        }

        private void Fill()
        {
            string MTopicTitle;
            int prevRow = 0;
            int Fullcount = mmDocument.CentralTopic.AllSubTopics.Count;
            // The maximum is the central topic's AllSubTopics count plus one; GenerateTopics takes
            // one sub-step for each topic it meets at level 1.
            ProgressForm.SetSubMax(Fullcount + 1);
            ProgressForm.SetStep();
            ProgressForm.SetStatus("Filling project sheet");
            MTopicTitle = mmDocument.CentralTopic.Text;
            xlProjectsheet.Cells[1, 1].Value2 = MTopicTitle;
            xlProjectsheet.Cells[1, 1].Font.Bold = true;
            // The dates are gathered afresh on each fill, so an Update sees only the map's dates.
            this.minDate = DateTime.MinValue;
            this.maxDate = DateTime.MinValue;
            // Starts from a row count of 0 at level 1, and the returned count is the last data
            // row. Example: a map with 5 unfiltered topics gives TotalRows 5, on sheet rows 4 to
            // 8.
            prevRow = this.GenerateTopics(mmDocument.CentralTopic, 1, prevRow);
            this.TotalRows = prevRow;
            if (
                (this.minDate > DateTime.MinValue)
                && (this.maxDate > DateTime.MinValue)
               )
            {
                this.AllowGantt = true;
            }
            else
            {
                this.AllowGantt = false;
            }
        }

        /// <summary>
        /// Writes a row for each unfiltered child of mmParentTopic, recurses into every child, and
        /// returns the running count of data rows. RowNumber is a count, not a sheet row: data row
        /// n goes on sheet row n + 3, below the headers in row 3.
        /// </summary>
        private int GenerateTopics(MINDJET.Topic mmParentTopic, int TopicLevel, int RowNumber)
        {
            int count = mmParentTopic.AllSubTopics.Count;
            string Resources;
            int Complete;
            DateTime StartDate;
            DateTime DueDate;
            int durationInHours;
            string Note;
            string Guid;
            // The count before this call's first child, later used to find the span of rows
            // written beneath the parent.
            int copyRowNumb = RowNumber;
            for (int i = 1; i <= count; i++)
            {
                if (TopicLevel == 1) { this.ProgressForm.SetSubStep(); }
                MINDJET.Topic mmActiveTopic = mmParentTopic.AllSubTopics[i];
                // only build non-filtered topics
                if (!mmActiveTopic.Filtered)
                {
                    RowNumber += 1;
                    string Title = mmActiveTopic.Text;
                    StartDate = mmActiveTopic.Task.StartDate;
                    DueDate = mmActiveTopic.Task.DueDate;
                    Resources = mmActiveTopic.Task.Resources;
                    Complete = mmActiveTopic.Task.Complete;
                    MINDJET.MmTaskPriority Priority = mmActiveTopic.Task.Priority;
                    durationInHours = mmActiveTopic.Task.DurationInHours;
                    Note = mmActiveTopic.Notes.Text;
                    Guid = mmActiveTopic.Guid;
                    this.ProgressForm.SetSubStatus("Processing topic '" + mmActiveTopic.Text + "'");
                    xlProjectsheet.Cells[RowNumber+3, 1].Value2 = Title;
                    // Level 1 titles get font colour index 5, and titles at levels 1 and 2 are
                    // bold.
                    if (TopicLevel == 1)
                    {
                        xlProjectsheet.Cells[RowNumber + 3, 1].Font.ColorIndex = 5;
                    }
                    
                    if (TopicLevel < 3) {
                        xlProjectsheet.Cells[RowNumber + 3, 1].Font.Bold = true;
                    }
                    // Dates at or below SpreadsheetHelpers.MinimumDate count as unset and are written
                    // as 0, which the B and C number format then shows as "-".
                    if (StartDate > SpreadsheetHelpers.MinimumDate)
                    {
                        xlProjectsheet.Cells[RowNumber + 3, 2].Value2 = StartDate;
                        // The MinValue test lets the first real date seed the minimum, since
                        // DateTime.MinValue would otherwise always be the smaller value.
                        if ((StartDate < this.minDate) || (this.minDate == DateTime.MinValue))
                        {
                            this.minDate = StartDate;
                        }
                    }
                    else
                    {
                        xlProjectsheet.Cells[RowNumber + 3, 2].Value2 = 0;
                    }
                    if (DueDate > SpreadsheetHelpers.MinimumDate)
                    {
                        xlProjectsheet.Cells[RowNumber + 3, 3].Value2 = DueDate;
                        if ((DueDate > this.maxDate) || (this.maxDate == DateTime.MinValue))
                        {
                            this.maxDate = DueDate;
                        }
                    }
                    else
                    {
                        xlProjectsheet.Cells[RowNumber + 3, 3].Value2 = 0;
                    }
                    
                    // A negative completion such as -1 is written as 0; UpdateMM writes 0 back
                    // only when the topic does not hold -1, so an unset value survives the round
                    // trip.
                    if (Complete < 0)
                    {
                        Complete = 0;
                    }
                    xlProjectsheet.Cells[RowNumber + 3, 4].Value2 = Complete;
                    xlProjectsheet.Cells[RowNumber + 3, 5].Value2 = Priority;
                    xlProjectsheet.Cells[RowNumber + 3, 6].Value2 = durationInHours;
                    //do comments
                    Note = Note.Replace('\r', ' ');
                    if (Note != "")
                    {
                        xlProjectsheet.Cells[RowNumber + 3, 1].AddComment(Note);
                        xlProjectsheet.Cells[RowNumber + 3, 1].Comment.Shape.TextFrame.AutoSize = true;
                    }
                    if (Resources != "")
                    {
                        String tag = SpreadsheetHelpers.GetResourceTaskManager(Resources);
                        object saveColor;
                        if (this.Resources.ContainsKey(tag))
                        {
                            saveColor = this.Resources[tag];
                        }
                        else
                        {
                            // A new tag gets the next palette index, from 5 to 56 and then round
                            // again; the resulting RGB colour is read back and stored so repeat
                            // tags reuse it.
                            int colorIdx = this.Resources.Count % 52 + 5; 
                            // The RGB value is obtained by setting the palette index on the cell
                            // and reading Interior.Color back. Example: with 52 tags already
                            // stored, the next tag gets index 52 % 52 + 5 = 5 again.
                            xlProjectsheet.Cells[RowNumber + 3, 7].Interior.ColorIndex = colorIdx;
                            saveColor = xlProjectsheet.Cells[RowNumber + 3, 7].Interior.Color;
                            this.Resources.Add(tag, saveColor);
                        }
                        xlProjectsheet.Cells[RowNumber + 3, 7].Interior.Color = saveColor;
                    xlProjectsheet.Cells[RowNumber + 3, 7].Value2 = Resources;
                    }
                    else
                    {
                        // A topic with no resources shows "-", and UpdateMM turns "-" back into an
                        // empty resource string.
                        xlProjectsheet.Cells[RowNumber + 3, 7].Value2 = "-";
                        xlProjectsheet.Cells[RowNumber + 3, 7].Interior.ColorIndex = 2;
                    }
                    // Column H holds the topic Guid in font colour index 2; UpdateMM uses it to
                    // find the topic each row came from.
                    xlProjectsheet.Cells[RowNumber + 3, 8].Font.ColorIndex = 2;
                    xlProjectsheet.Cells[RowNumber + 3, 8].Value2 = Guid;             
                }
                // The recursion sits outside the filter test, so children of a filtered topic
                // still get rows. Calls reach level 9, because level 8 is the last level that
                // recurses.
                if (TopicLevel <= 8)
                {//do recursive step thru all topics and subtopics
                    RowNumber = this.GenerateTopics(mmActiveTopic, TopicLevel + 1, RowNumber);
                }
            }
            // Groups the rows of all descendants written in this call, not the parent's own row;
            // because Outline.SummaryRow is set to above, the parent row serves as the group's
            // summary. Example: a parent on data row 2 whose children fill rows 3 and 4 groups
            // sheet rows 6:7. The level 1 call, made for the central topic, groups nothing.
            if ((RowNumber > copyRowNumb) && (TopicLevel > 1))
            {
                EXCEL.Range range;
                range = xlProjectsheet.get_Range((copyRowNumb + 4) + ":" + (RowNumber + 3), Type.Missing);
                range.Group(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                this.OutlineRanges.Add(range);
            }
            return RowNumber;
        }

        /// <summary>
        /// Starts a new visible Excel instance and workbook, keeps only the first sheet, and lays
        /// out the title row, the date cell and header row 3.
        /// </summary>
        private void Create()
        {
            int prevSheetCount = 0;
            int j;
            this.ProgressForm.SetStatus("Initializing...");
            this.xlApplication = new EXCEL.Application();
            this.xlApplication.Visible = true;
            // Alerts are turned off so that deleting the extra sheets raises no confirmation
            // prompt.
            this.xlApplication.DisplayAlerts = false;
            this.xlWorkbook = xlApplication.Workbooks.Add(System.Reflection.Missing.Value);
            prevSheetCount = xlWorkbook.Sheets.Count;
            if (prevSheetCount > 1)
            {
                // Index 2 is deleted each time because the remaining sheets shift down after each
                // delete.
                for (j = 2; j <= prevSheetCount; j++)
                {
                    ((EXCEL.Worksheet)xlWorkbook.Sheets[2]).Delete();
                }
            }
            this.ProgressForm.SetStep();
            this.ProgressForm.SetStatus("Creating project sheet");
            this.xlProjectsheet = (EXCEL.Worksheet)xlWorkbook.Sheets[1];
            this.xlProjectsheet.Name = "Project";
            this.xlProjectsheet.Cells.Font.Name = "Verdana";
            this.xlProjectsheet.Cells.Font.Size = 8;
            this.xlProjectsheet.Tab.ColorIndex = 2;
            // Set headers
            xlProjectsheet.Cells[3, "A"].Value2 = "Task";
            xlProjectsheet.Cells[3, "A"].ColumnWidth = "32.29";
            xlProjectsheet.Cells[3, "B"].Value2 = "Start date";
            xlProjectsheet.Cells[3, "B"].ColumnWidth = "17";
            xlProjectsheet.Cells[3, "C"].Value2 = "Due date";
            xlProjectsheet.Cells[3, "C"].ColumnWidth = "17";
            xlProjectsheet.Cells[3, "D"].Value2 = "%";
            xlProjectsheet.Cells[3, "D"].ColumnWidth = "4.86";
            xlProjectsheet.Cells[3, "E"].Value2 = "Priority";
            xlProjectsheet.Cells[3, "E"].ColumnWidth = "6.86";
            xlProjectsheet.Cells[3, "F"].Value2 = "Hours";
            xlProjectsheet.Cells[3, "F"].ColumnWidth = "6.86";
            xlProjectsheet.Cells[3, "G"].Value2 = "Resources";
            xlProjectsheet.Cells[3, "G"].ColumnWidth = "45.43";
            // Format headers
            xlProjectsheet.Rows[3].Interior.ColorIndex = 11;
            xlProjectsheet.Rows[3].Font.Bold = true;
            xlProjectsheet.Rows[3].Font.ColorIndex = 2;
            // Summary rows sit above their detail rows, which matches GenerateTopics grouping the
            // rows beneath each parent's row.
            this.xlProjectsheet.Outline.SummaryRow = EXCEL.XlSummaryRow.xlSummaryAbove;
            this.xlProjectsheet.Outline.AutomaticStyles = false;
            // Fill out header
            xlProjectsheet.Cells[1, 6].Value2 = "Date:";
            // This is a formula, so the cell shows the day the workbook is recalculated, not the
            // day of the export.
            xlProjectsheet.Cells[1, 7].Formula = "=TODAY()";
            xlProjectsheet.Cells[1, 7].NumberFormat = "dd-mmm-yyyy";
            xlProjectsheet.Cells[1, 7].Font.Bold = true;
            xlProjectsheet.Cells[1, 6].HorizontalAlignment = EXCEL.Constants.xlRight;
            xlProjectsheet.Cells[1, 7].HorizontalAlignment = EXCEL.Constants.xlLeft;
        }

        /// <summary>
        /// Undoes one Fill: it ungroups the saved ranges and deletes data rows 4 to TotalRows + 3,
        /// and any rows below them shift up.
        /// </summary>
        private void Clear()
        {
            // Ungroup all outline ranges, while their rows are still there, and forget them
            foreach (EXCEL.Range item in OutlineRanges)
            {
                item.Ungroup();
            }
            OutlineRanges.Clear();
            // With TotalRows 0 this address would be A4:H3, which Excel reads as A3:H4 and which
            // includes the header row.
            EXCEL.Range Range1 = xlProjectsheet.get_Range("A4",("H" + (this.TotalRows + 3)));
            // Delete all rows; a fill that wrote none left nothing to delete.
            if (this.TotalRows > 0)
            {
                Range1.Rows.Delete(EXCEL.XlDirection.xlUp);
            }
        }

        /// <summary>
        /// Shades column A of the data rows, draws borders from A3 to column G of the last row, and
        /// gives columns B and C a number format whose zero and negative sections show "-". Each
        /// completion cell in column D gets its own condition, which colours it with index 4 when
        /// the value equals 100.
        /// </summary>
        private void Format()
        {
            EXCEL.FormatCondition Condition;
            this.ProgressForm.SetStep();
            this.ProgressForm.SetStatus("Formatting project sheet (1/2)");
            this.xlProjectsheet.get_Range("A4", ("A" + (this.TotalRows + 3))).Cells.Interior.ColorIndex = 36;
            this.xlProjectsheet.get_Range("A3", ("G" + (this.TotalRows + 3))).Cells.Borders.LineStyle = 1;
            this.xlProjectsheet.get_Range("B4", ("B" + (this.TotalRows + 3))).NumberFormat = "dd-mmm-yyyy;-;-;@";
            this.xlProjectsheet.get_Range("C4", ("C" + (this.TotalRows + 3))).NumberFormat = "dd-mmm-yyyy;-;-;@";
            this.ProgressForm.SetSubMax(this.TotalRows);
            this.ProgressForm.SetStatus("Formatting project sheet (2/2)");
            // Walks sheet rows 4 to TotalRows + 3, taking one progress sub-step per row.
            for (int i = 4; i < (this.TotalRows + 4); i++)
            {
                this.ProgressForm.SetSubStep();
                this.ProgressForm.SetSubStatus("Processing row " + (i-3) + " of " + this.TotalRows);
                Condition = xlProjectsheet.Cells[i, 4].FormatConditions.Add(EXCEL.XlFormatConditionType.xlCellValue, EXCEL.XlFormatConditionOperator.xlEqual, 100, 100);
                Condition.Interior.ColorIndex = 4;
            }
        }

}

}
