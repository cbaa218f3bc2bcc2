/*
 * Lets the user pick an XML spreadsheet, runs it through the import_excelmatrix.xsl stylesheet
 * from the install directory, and hands the resulting XML text to MindManager as a new document.
 * All the work happens in the constructor, so creating the object performs the import. Errors are
 * shown in a message box rather than thrown.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using File = System.IO.File;

namespace AddIn
{
    class XLSLoader
    {
        public XLSLoader(string InstallDir, Mindjet.MindManager.Interop.Application applicationObject)
        {
            FileStream XLS = null;
            FileStream TMS = null;
            try
            {
                OpenFileDialog OpenDialog = new OpenFileDialog();
                OpenDialog.Title = "Open XML Spreadsheet";
                OpenDialog.Filter = "XML Spreadsheets (*.xml)|*.xml";
                OpenDialog.FilterIndex = 2;
                OpenDialog.RestoreDirectory = true;

                if (OpenDialog.ShowDialog() == DialogResult.OK)
                {
                    XLS = File.OpenRead(OpenDialog.FileName);
                    XmlTextReader XLSDoc = new XmlTextReader(XLS);
                    // With no resolver, the reader does not fetch external entities or DTDs that
                    // the chosen file references.
                    XLSDoc.XmlResolver = null;

                    XPathDocument XPExcelDoc = new XPathDocument(XLSDoc);
                    // The path is plain concatenation, so InstallDir needs a trailing separator:
                    // "C:\\AddIn\\" gives "C:\\AddIn\\import_excelmatrix.xsl".
                    TMS = File.OpenRead(InstallDir + "import_excelmatrix.xsl");
                    XmlTextReader TMSDoc = new XmlTextReader(TMS);

                    XslCompiledTransform myXslTrans = new XslCompiledTransform();
                    myXslTrans.Load(TMSDoc);

                    StringBuilder sb = new StringBuilder();
                    TextWriter WriteToString = new StringWriter(sb);
                    myXslTrans.Transform(XPExcelDoc, null, WriteToString);
                    applicationObject.AllDocuments.AddExternalFromXmlString(WriteToString.ToString(), true, true);

                    WriteToString.Close();
                    TMSDoc.Close();
                    TMS.Close();
                    XLSDoc.Close();
                    XLS.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a malformed file, a missing stylesheet or a rejected
                // import, ends here, and the constructor returns normally.
                MessageBox.Show(e.Message, "aHa!XLS Import");
            }
            finally
            {
                // A failed import must not leave the picked file or the stylesheet locked.
                if (XLS != null) XLS.Close();
                if (TMS != null) TMS.Close();
            }
        }
    }
}
