/*
 * Holds static helpers for sheet writing: a fixed base date, trimming a resource list to its first
 * entry, and turning a column number into letters.
 */
using System;
using System.Windows.Forms;
using Mindjet.MindManager.Interop;
using Excel=Microsoft.Office.Interop.Excel;

namespace AddIn
{
	public static class SpreadsheetHelpers
	{
		//Ref to gets Minimum date
		public static DateTime MinimumDate = new DateTime(1899, 12, 30, 12, 0, 0);
        /// <summary>
        /// Returns the text before the first comma, so "A, B" gives "A". A string with no comma, or
        /// one whose comma is at position 0, is returned whole.
        /// </summary>
        public static string GetResourceTaskManager(string TopicResources)
        {
            string Resources;
            int pos = TopicResources.IndexOf(',');
            if (pos > 0)
            {
                Resources = TopicResources.Substring(0, pos);
            }
            else
            {
                Resources = TopicResources;
            }
            return Resources;
        }
        /// <summary>
        /// Treats the number as zero-based and splits it by 26: 0 gives A, 25 gives Z, 26 gives AA
        /// and 27 gives AB. When the quotient is zero the first character is a space, which Trim
        /// removes, and at most two characters are built.
        /// </summary>
        public static string ColumnLetter(int excelColumn)
        {
            string columnName = "";
            int a = excelColumn / 26;
            int b = excelColumn % 26;
            char ac;
            char bc;
            a = a + 64;
            b = b + 65;
            if (a > 64)
            {
                ac = (char)a;
            }
            else
            {
                ac = ' ';
            }
            bc = (char)b;
            columnName = ac.ToString() + bc.ToString();
            columnName = columnName.Trim();
            return columnName;
        }

	}
}
