/*
 * Drives an Excel instance over COM to fill a template and export it. Initialize starts Excel,
 * requires a major version of at least 16, and opens the file read-only. SupplyData writes a 2D
 * array into a named sheet from A1 and autofits rows. SaveAs writes either a password-protected
 * .xlsx or a PDF of the first worksheet that is then encrypted in place. Each step stores a (code,
 * message) pair in status, with "M0" for success, and Initialize and SupplyData return null on
 * failure so chained calls need checking.
 */
using ECOPES.Model.Extension;
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ECOPES.Engine.ExcelExporting
{
    public class Exporting : IDisposable
    {
        #region Public Interface

        /// <summary>
        /// Holds the result of the last step; failure codes carry the COM or IO exception message.
        /// </summary>
        public (string code, string message) status { get; private set; }
        /// <summary>
        /// Read only in StartApplication, so it has to be set before Initialize to have any effect.
        /// </summary>
        public bool applicationVisible { private get; set; } = false;

        /// <summary>
        /// Looked up by SupplyData; a workbook without a sheet of this name yields F027.
        /// </summary>
        public string dataSheetName { private get; set; } = "Data";

        public Exporting Initialize(string filePath)
        {
            status = StartApplication();
            // Excel may already be running here, so the caller still needs Dispose to quit it.
            if (status.code != "M0")
                return null;
            status = OpenFile(filePath);
            if (status.code != "M0")
                return null;

            return this;
        }

        public Exporting SupplyData(object[,] data)
        {
            Worksheet sheet;
            try
            {
                sheet = workbook.Worksheets[dataSheetName];
            }
            catch (COMException e)
            {
                status = ("F027", e.Message);
                return null;
            }
            // Interop cells are 1-based, so the array's row and column counts name the
            // bottom-right cell: a 3 by 4 array gives D3 and the range A1:D3 matches its shape
            // exactly.
            Range cell = sheet.Cells[data.GetLength(0), data.GetLength(1)];
            sheet.Range["A1", cell].Value2 = data;

            // Runs after the values are written so the row heights fit the new text.
            workbook.AutoFitToWrapTextCell();

            return this;
        }

        public (string code, string message) SaveAs(string filePath, string password)
        {
            // Excel file
            if (filePath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Removes any existing file first; File.Delete does nothing when the file is
                    // absent.
                    File.Delete(filePath);
                    workbook.SaveAs(
                        Filename: filePath,
                        FileFormat: XlFileFormat.xlOpenXMLWorkbook,
                        Password: password,
                        AccessMode: XlSaveAsAccessMode.xlNoChange
                    );
                    // The assignment both records the result in status and returns it.
                    return status = ("M0", null);
                }
                catch (Exception e) when (e is COMException || e is IOException)
                {
                    return status = ("F024", e.Message);
                }
            }

            // Pdf
            filePath = filePath.EnsureFileExtension(".pdf");
            // Any path not ending in .xlsx falls through to PDF export.
            try
            {
                // Only the first worksheet is exported, called late-bound through dynamic,
                // whatever dataSheetName is.
                File.Delete(filePath);
                ((dynamic)workbook.Worksheets[1]).ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, filePath);
            }
            catch (Exception e) when (e is COMException || e is IOException)
            {
                return status = ("F025", e.Message);
            }
            // The PDF is first written without protection and then rewritten in place by
            // EncryptPdf.
            return status = EncryptPdf(filePath, password);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Both fields stay null until StartApplication and OpenFile succeed, which is what Dispose
        /// checks.
        /// </summary>
        private Application application;
        private Workbook workbook;

        private (string code, string message) StartApplication()
        {
            // App
            try
            {
                // The COM object is created from a fixed CLSID and cast to the interop Application
                // type.
                Type type = Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
                application = (Application)Activator.CreateInstance(type);
                application.Visible = applicationVisible;
            }
            catch (COMException e)
            {
                return ("F021", e.Message);
            }

            // Version
            var ver = application.Version;
            // The major version is the part before the first dot: "16.0" gives 16 and passes,
            // while "15.0" gives 15 and returns F022 with Excel left running.
            if (int.Parse(ver.Split('.')[0]) < 16)
            {
                return ("F022", $"Version {ver} is not supported!");
            }

            return ("M0", null);
        }

        private (string code, string message) OpenFile(string filePath)
        {
            // File
            try
            {
                // Opened read-only so the template itself is never overwritten; UpdateLinks false
                // skips refreshing external links.
                workbook = application.Workbooks.Open(filePath, UpdateLinks: false, ReadOnly: true);
            }
            catch (COMException e)
            {
                return ("F023", e.Message);
            }
            return ("M0", null);
        }

        /// <summary>
        /// Closes without saving so the template is left untouched, and releases the COM objects;
        /// a second call, or one after Excel failed to start, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (workbook != null)
            {
                workbook.Close(false);
                Marshal.ReleaseComObject(workbook);
                workbook = null;
            }
            if (application != null)
            {
                application.Quit();
                Marshal.ReleaseComObject(application);
                application = null;
            }
        }

        /// <summary>
        /// Reopens the exported PDF with PdfSharp, sets a user password and saves it over the same
        /// path.
        /// </summary>
        private (string code, string message) EncryptPdf(string filePath, string password)
        {
            (string code, string message) result;
            try
            {
                var doc = PdfSharp.Pdf.IO.PdfReader.Open(filePath);
                doc.SecuritySettings.UserPassword = password;
                doc.SecurityHandler.SetEncryptionToV5(true);
                doc.Save(filePath);
                result = ("M0", null);
            }
            catch (Exception e)
            {
                result = ("F026", e.Message);
            }
            // Delete unencrypted document
            if (result.code != "M0")
            {
                try
                {
                    File.Delete(filePath);
                }
                catch { }
            }

            return result;
        }

        #endregion
    }
}
