/*
 * Gives callers a file-based entry point to the EPPlusHelper workbook wrapper, covering sheet
 * creation from lists, cell and column locking, reading a sheet's table back as objects, saving
 * and launching. Every constructor first installs a process-wide handler that loads missing
 * assemblies from resources embedded in this assembly, then either opens the named file or deletes
 * it to start fresh. CreateSheet builds a sheet, optionally protects it, and writes the list
 * through AddList; the lock and unlock calls then set which cells stay editable under that
 * protection.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WELVAVEX.Common.Utilities.Helpers.ExcelHelper
{
    public class ExcelHelper : IDisposable
    {
        private readonly EPPlusHelper _epp;
        private static bool _resolverRegistered;

        /// <summary>
        /// With loadExisting true the file is opened and its sheets registered; otherwise any file
        /// at that path is deleted first so that a new workbook replaces it.
        /// </summary>
        public ExcelHelper(string filename, bool loadExisting)
        {
            // Registration happens before any EPPlusHelper is built, so the handler is already in
            // place when EPPlus types are first needed.
            RegisterAssemblyResolver();

            if (loadExisting)
            {
                _epp = new EPPlusHelper(filename);
                return;
            }

            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                    // Any failure from the delete, such as a locked or read-only file, is reported
                    // as this IOException.
                    throw new IOException("File already exists and could not be deleted: " + filename);
                }
            }

            _epp = new EPPlusHelper(filename);
        }

        /// <summary>
        /// Always starts a new file: an existing one is deleted, and author, title and subject go
        /// into the workbook properties.
        /// </summary>
        public ExcelHelper(string filename, string author = "", string title = "", string subject = "")
        {
            RegisterAssemblyResolver();

            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                    throw new IOException("File already exists and could not be deleted: " + filename);
                }
            }

            _epp = new EPPlusHelper(filename, author, title, subject);
        }

        private void RegisterAssemblyResolver()
        {
            // One handler serves every instance, so it is added only once.
            if (_resolverRegistered)
                return;
            _resolverRegistered = true;

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // The requested name becomes an embedded resource name prefixed with this
                // assembly's simple name, so a request for EPPlus from an assembly named Tools
                // looks for "Tools.EPPlus.dll".
                String assemblyName = $"{Assembly.GetExecutingAssembly().FullName.Split(',')[0]}.{new AssemblyName(args.Name).Name}.dll";

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName))
                {
                    // Returning null lets the runtime report the load failure just as it would
                    // without the handler.
                    if (stream == null)
                        return null;

                    var assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
        }

        public void SetWorkbookProperties(string author = "", string title = "", string subject = "")
        {
            _epp.SetWorkbookProperties(author, title, subject);
        }

        /// <summary>
        /// Row 1 holds the title, so the list's header lands in row 2; with a password every cell
        /// starts locked, and unlike the other overload, filtering and sorting stay blocked.
        /// </summary>
        public void CreateSheet<T>(string sheetName, string title, List<T> list, string password = null)
        {
            ExcelWorksheet ws = _epp.CreateSheet(sheetName);

            if (!string.IsNullOrEmpty(password))
            {
                ws.Protection.IsProtected = true;
                ws.Protection.SetPassword(password);
            }

            ExcelRange cell = ws.Cells["A1"];

            cell.Value = title;
            cell.Style.Font.Bold = true;
            cell.Style.Font.Size = 14;

            ws.AddList(1, 2, list);
        }

        /// <summary>
        /// Filtering and sorting remain allowed under protection, so the table that AddList writes
        /// can still be filtered and sorted while its cells are locked.
        /// </summary>
        public void CreateSheet<T>(string sheetName, List<T> list, string password = null)
        {
            ExcelWorksheet ws = _epp.CreateSheet(sheetName);

            if (!string.IsNullOrEmpty(password))
            {
                ws.Protection.IsProtected = true;
                ws.Protection.SetPassword(password);
                ws.Protection.AllowAutoFilter = true;
                ws.Protection.AllowSort = true;
            }

            ws.AddList(1, 1, list);
        }

        public void UnlockColumn(string sheetName, int columnRef)
        {
            _epp.UnlockColumn(sheetName, columnRef);
        }

        public void LockColumn(string sheetName, int columnRef)
        {
            _epp.LockColumn(sheetName, columnRef);
        }

        public void UnlockCell(string sheetName, string cellRef)
        {
            _epp.UnlockCell(sheetName, cellRef);
        }

        public void LockCell(string sheetName, string cellRef)
        {
            _epp.LockCell(sheetName, cellRef);
        }

        /// <summary>
        /// Works only on sheets the wrapper knows, meaning ones opened with loadExisting true or
        /// created by this instance; the objects come from the sheet's first table.
        /// </summary>
        public IEnumerable<T> GetWorksheetAsObjects<T>(string sheetName) where T : new()
        {
            return _epp.GetTableAsObjects<T>(sheetName);
        }

        /// <summary>
        /// A non-empty password encrypts the saved file, while null or empty saves it unencrypted.
        /// </summary>
        public void Save(string password = null)
        {
            if (string.IsNullOrEmpty(password))
                _epp.Save();
            else
                _epp.Save(password);
        }

        public void Launch()
        {
            _epp.Launch();
        }

        /// <summary>
        /// Passes the call to the wrapper, which disposes the package; calling it again does
        /// nothing more.
        /// </summary>
        public void Dispose()
        {
            _epp.Dispose();
        }
    }
}
