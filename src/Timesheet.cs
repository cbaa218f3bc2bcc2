/*
 * Pairs a resource's worksheet with the number of task rows it holds.
 */
using Microsoft.Office.Interop.Excel;

namespace AddIn
{
    class Timesheet
    {
        public Worksheet xlWorksheet;
        /// <summary>
        /// Task rows start at sheet row 3, so the next free row is RowCount + 3.
        /// </summary>
        public int RowCount;
        public int TotalDuration;
    }
}
