/*
 * Wraps one EPPlus package together with a name-to-worksheet dictionary that the sheet-level
 * methods check before they act. A workbook can be started in memory, opened from a file, or bound
 * to a file path with author, title and subject set; only the single-path constructor fills the
 * dictionary from sheets already in the file. Save falls back to SaveAs on the stored FileName
 * until a first save has happened, and Launch opens the file only after one. Disposing releases
 * the package.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace WELVAVEX.Common.Utilities.Helpers.ExcelHelper
{
    public class EPPlusHelper : IDisposable
    {
        private bool disposed;
        private readonly ExcelPackage _package;
        public ExcelPackage Package { get { return _package; } }

        public string FileName { get; set; }
        /// <summary>
        /// Holds only sheets registered here, meaning those read in by the single-path constructor
        /// and those made by CreateSheet; sheets added directly through Package are not in it.
        /// </summary>
        public Dictionary<string, ExcelWorksheet> _worksheets { get; private set; }
        /// <summary>
        /// Set by either SaveAs overload and never cleared; Save, Save(password) and Launch all
        /// test it.
        /// </summary>
        private bool _isSaved;

        /// <summary>
        /// No FileName is set here, so Save does nothing until SaveAs is called with a path.
        /// </summary>
        public EPPlusHelper()
        {
            _package = new ExcelPackage();
            _package.Workbook.Properties.Created = DateTime.Now;
            _worksheets = new Dictionary<string, ExcelWorksheet>();
        }

        /// <summary>
        /// A path that does not exist yet starts an empty workbook bound to it; otherwise every
        /// existing sheet is registered by name so the lookup methods can find it.
        /// </summary>
        public EPPlusHelper(string fileName)
        {
            this.FileName = fileName;
            var fileInfo = new FileInfo(fileName);
            _package = new ExcelPackage(fileInfo);
            _worksheets = new Dictionary<string, ExcelWorksheet>();

            if (!fileInfo.Exists)
                _package.Workbook.Properties.Created = DateTime.Now;
            else
            {
                foreach (var w in _package.Workbook.Worksheets)
                    _worksheets.Add(w.Name, w);
            }
        }

        /// <summary>
        /// The dictionary stays empty even when the file exists, so only sheets made through
        /// CreateSheet can be found by name. A call with only a path goes to the single-path
        /// constructor instead, because C# prefers the overload that needs no default arguments.
        /// </summary>
        public EPPlusHelper(string fileName, string author = "", string title = "", string subject = "")
        {
            this.FileName = fileName;
            var fileInfo = new FileInfo(fileName);
            _package = new ExcelPackage(fileInfo);
            _package.Workbook.Properties.Created = DateTime.Now;
            this.SetWorkbookProperties(author, title, subject);

            _worksheets = new Dictionary<string, ExcelWorksheet>();
        }

        public void SetWorkbookProperties(string author, string title, string subject)
        {
            _package.Workbook.Properties.Author = author;
            _package.Workbook.Properties.Title = title;
            _package.Workbook.Properties.Subject = subject;
        }

        public ExcelWorksheet CreateSheet(string sheetName)
        {
            // The duplicate check covers only names registered in the dictionary.
            if (_worksheets.ContainsKey(sheetName))
                throw new ArgumentException("Worksheet with name already exists: " + sheetName);

            var ws = _package.Workbook.Worksheets.Add(sheetName);
            ws.Name = sheetName; //Setting Sheet's name
            ws.Cells.Style.Font.Size = 11; //Default font size for whole sheet
            ws.Cells.Style.Font.Name = "Calibri"; //Default Font name for whole sheet

            _worksheets.Add(sheetName, ws);
            return ws;
        }

        public IEnumerable<T> GetTableAsObjects<T>(string sheetName) where T : new()
        {
            if (!_worksheets.ContainsKey(sheetName))
                throw new ArgumentException("Worksheet not found: " + sheetName);

            ExcelWorksheet ws = _worksheets[sheetName];

            if (!ws.Tables.Any())
                throw new ArgumentException("No tables found in worksheet: " + sheetName);

            // Only the first table on the sheet is read, and any others are ignored.
            return ws.Tables[0].ConvertTableToObjects<T>();
        }

        public void SaveAs(string fileName)
        {
            this.FileName = fileName;
            FileInfo fi = new FileInfo(this.FileName);
            _package.SaveAs(fi);
            _isSaved = true;
        }

        public void SaveAs(string fileName, string password)
        {
            this.FileName = fileName;
            FileInfo fi = new FileInfo(this.FileName);
            _package.SaveAs(fi, password);
            _isSaved = true;
        }

        /// <summary>
        /// After the first save the package writes back to the file it is bound to; before that,
        /// the stored FileName is used through SaveAs, and with no FileName the call does nothing.
        /// </summary>
        public void Save()
        {
            if (_isSaved)
                _package.Save();
            else if (!string.IsNullOrEmpty(FileName))
                SaveAs(FileName);
        }

        /// <summary>
        /// Uses the same fallback as Save, with the file encrypted under the password.
        /// </summary>
        public void Save(string password)
        {
            if (_isSaved)
                _package.Save(password);
            else if (!string.IsNullOrEmpty(FileName))
                SaveAs(FileName, password);
        }

        /// <summary>
        /// Locked takes effect only while the sheet is protected, as ExcelHelper.CreateSheet sets
        /// up when given a password.
        /// </summary>
        internal void LockColumn(string sheetName, int columnRef)
        {
            if (!_worksheets.ContainsKey(sheetName))
                throw new ArgumentException("Worksheet with name does not exists: " + sheetName);

            _worksheets[sheetName].Column(columnRef).Style.Locked = true;
        }

        internal void LockCell(string sheetName, string cellRef)
        {
            if (!_worksheets.ContainsKey(sheetName))
                throw new ArgumentException("Worksheet with name does not exists: " + sheetName);

            _worksheets[sheetName].Cells[cellRef].Style.Locked = true;
        }

        internal void UnlockCell(string sheetName, string cellRef)
        {
            if (!_worksheets.ContainsKey(sheetName))
                throw new ArgumentException("Worksheet with name does not exists: " + sheetName);

            _worksheets[sheetName].Cells[cellRef].Style.Locked = false;
        }

        internal void UnlockColumn(string sheetName, int columnRef)
        {
            if (!_worksheets.ContainsKey(sheetName))
                throw new ArgumentException("Worksheet with name does not exists: " + sheetName);

            _worksheets[sheetName].Column(columnRef).Style.Locked = false;
        }

        #region IDisposable Support

        /// <summary>
        /// Does nothing before a save in this instance; UseShellExecute opens the path in the
        /// program associated with its extension instead of trying to run the file itself.
        /// </summary>
        public void Launch()
        {
            if (_isSaved)
                Process.Start(new ProcessStartInfo(this.FileName) { UseShellExecute = true });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false when called from the finalizer, and then the package is left alone;
        /// the flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                _package?.Dispose();

            disposed = true;
        }

        ~EPPlusHelper()
        {
            Dispose(false);
        }
        #endregion
    }
}
