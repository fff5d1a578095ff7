/*
 * Drives one report through a Word COM instance. Initialize starts Word and opens the template
 * read-only, SupplyData fills it from a record list, SaveAs writes a .docx or a password-protected
 * PDF, and Dispose quits Word without saving. Each step records a (code, message) pair in status,
 * where "M0" marks success, and the fluent steps return null on failure so callers check status.
 * applicationVisible must be set before Initialize because Word's visibility is set when it
 * starts.
 */
using ECOPES.Engine.WordReporting.ContentControlComponent;
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.FieldComponent;
using ECOPES.Engine.WordReporting.Utility;
using ECOPES.Model.Extension;
using ECOPES.Repository;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting
{
    public class Reporting : IDisposable
    {
        public (string, string) status { get; private set; } = ("M0", null);
        public bool applicationVisible { private get; set; }

        public ProgressNode progressNode { get; } = new ProgressNode("Document");

        private Word.Application application;
        private Word.Document document;

        public Reporting Initialize(string filePath)
        {
            status = StartApplication();
            if (status.Item1 != "M0") return null;

            status = OpenFile(filePath);
            if (status.Item1 != "M0") return null;

            return this;
        }

        /// <summary>
        /// A COM failure while creating the instance is reported as F021. Builds with a major
        /// version below 16 are rejected as F022, so "15.0.4420" fails and "16.0.x" passes.
        /// </summary>
        private (string, string) StartApplication()
        {
            try
            {
                var wordApplication = (Word.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
                wordApplication.Visible = applicationVisible;
                application = wordApplication;
            }
            catch (COMException e)
            {
                return ("F021", e.Message);
            }

            // check word build version
            string version = application.Build;
            int major = int.Parse(application.Build.Split('.')[0]);
            if (major < 16)
                return ("F022", $"Build {version} is not supported!");

            return ("M0", null);
        }

        private (string, string) OpenFile(string filePath)
        {
            try
            {
                document = application.Documents.Open(filePath, ConfirmConversions: true, ReadOnly: true);
            }
            catch (COMException e)
            {
                return ("F023", e.Message);
            }
            return ("M0", null);
        }

        /// <summary>
        /// Assigns the static Repository&lt;T&gt;.operation, which is shared by every Reporting
        /// that uses the same T. ReportingException keeps the status it carries, and any other
        /// exception becomes F0 with its message.
        /// </summary>
        public Reporting SupplyData<T>(IList<T> data) where T : class, new()
        {
            Repository<T>.operation = RepositoryInMemory.QueryForResultSet;
            try
            {
                document.Content.UnlockTopmostFields()
                    .FillContentAndCreateChilds(new DataSource<T>(data), progressNode);
            }
            catch (ReportingException e)
            {
                status = e.status;
                return null;
            }
            catch (Exception e)
            {
                status = ("F0", e.Message);
                return null;
            }

            status = ("M0", null);
            return this;
        }

        /// <summary>
        /// A .docx path, in any case, is saved with Word's password. Any other path is forced to
        /// end in .pdf, exported, and then encrypted.
        /// </summary>
        public (string, string) SaveAs(string filePath, string password)
        {
            if (filePath.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    document.SaveAs2(filePath, Password: password);
                    return status = ("M0", null);
                }
                catch (COMException e)
                {
                    return status = ("F024", e.Message);
                }
            }

            filePath = filePath.EnsureFileExtension(".pdf");
            try
            {
                document.ExportAsFixedFormat(filePath, Word.WdExportFormat.wdExportFormatPDF);
            }
            catch (COMException e)
            {
                return status = ("F025", e.Message);
            }

            return status = EncryptPdf(filePath, password);
        }

        /// <summary>
        /// On any failure the exported file is deleted, so no unprotected PDF is left on disk. An
        /// error during that delete is swallowed, and the F026 status is still returned.
        /// </summary>
        private (string, string) EncryptPdf(string filePath, string password)
        {
            (string, string) result;
            try
            {
                var pdf = PdfReader.Open(filePath);
                pdf.SecuritySettings.UserPassword = password;
                pdf.SecurityHandler.SetEncryptionToV5(true);
                pdf.Save(filePath);

                result = ("M0", null);
            }
            catch (Exception e)
            {
                result = ("F026", e.Message);
            }

            if (result.Item1 != "M0")
            {
                try { File.Delete(filePath); } catch { }
            }

            return result;
        }

        /// <summary>
        /// Clearing the field makes a second Dispose a no-op.
        /// </summary>
        public void Dispose()
        {
            (application as Word._Application)?.Quit(Word.WdSaveOptions.wdDoNotSaveChanges);
            application = null;
        }
    }
}
