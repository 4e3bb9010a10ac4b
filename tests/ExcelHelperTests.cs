/*
 * Builds workbooks through ExcelHelper and reopens them with the EPPlus package to check titles,
 * header rows, cell locking, password saving and sheet-name checks. Also reads sheets back as
 * objects, converts spreadsheet serial dates from a table, and adds drawings through the worksheet
 * extension methods. Each test gets its own temporary folder, which Dispose deletes. The shared
 * person list has a time of day on its first birth date, so the round trip checks more than whole
 * days.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using Xunit;

namespace Helpers.Tests
{
    public class ExcelHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder and list.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("excelhelper").FullName;
        private readonly List<Person> _people = new List<Person>
        {
            new Person { Name = "Grace", Age = 85, Born = new DateTime(1906, 12, 9, 6, 30, 0) },
            new Person { Name = "Alan", Age = 41, Born = new DateTime(1912, 6, 23) },
        };

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void WritesAWorkbookFromLists()
        {
            string path = Path.Combine(_folder, "book.xlsx");
            // A non-workbook file at the path must not stop the helper from writing a new workbook
            // there.
            File.WriteAllText(path, "an older file that is replaced");

            var excel = new ExcelHelper(path, "author", "title", "subject");
            // The later author set here is the one the saved file must carry, over the one passed
            // to the constructor.
            excel.SetWorkbookProperties("Ada", "People", "Tests");
            excel.CreateSheet("Titled", "Our people", _people);
            excel.CreateSheet("Locked", _people, "pw");
            // Lock and unlock calls on the same column or cell are applied in order, and the last
            // one wins. Column 3 ends locked and column 2 unlocked. A3 stays unlocked, while A2 is
            // unlocked and then locked again.
            excel.UnlockColumn("Locked", 2);
            excel.UnlockColumn("Locked", 3);
            excel.LockColumn("Locked", 3);
            excel.UnlockCell("Locked", "A3");
            excel.UnlockCell("Locked", "A2");
            excel.LockCell("Locked", "A2");
            excel.Save();

            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                Assert.Equal("Ada", package.Workbook.Properties.Author);
                var titled = package.Workbook.Worksheets["Titled"];
                // With a title, the title takes row 1, the headers row 2, and the data starts at
                // row 3, so the second person lands in A4. The untitled locked sheet puts its
                // headers in row 1.
                Assert.Equal("Our people", titled.Cells["A1"].Value);
                Assert.Equal("Name", titled.Cells["A2"].Value);
                Assert.Equal("Alan", titled.Cells["A4"].Value);
                var locked = package.Workbook.Worksheets["Locked"];
                Assert.True(locked.Protection.IsProtected);
                Assert.Equal("Name", locked.Cells["A1"].Value);
                Assert.False(locked.Cells["B3"].Style.Locked);
                Assert.True(locked.Cells["C3"].Style.Locked);
                Assert.False(locked.Cells["A3"].Style.Locked);
                Assert.True(locked.Cells["A2"].Style.Locked);
            }
        }

        [Fact]
        public void SavesWithAPassword()
        {
            string path = Path.Combine(_folder, "secret.xlsx");
            var excel = new ExcelHelper(path, false);
            excel.CreateSheet("People", _people);
            excel.Save("pw");

            // Without the password the package cannot be read. With it, the first data row is in
            // row 2 because there is no title.
            Assert.ThrowsAny<Exception>(() => new ExcelPackage(new FileInfo(path)).Workbook.Worksheets.Count());
            using (var package = new ExcelPackage(new FileInfo(path), "pw"))
                Assert.Equal("Grace", package.Workbook.Worksheets["People"].Cells["A2"].Value);
        }

        [Fact]
        public void SheetNamesMustBeKnownAndUnique()
        {
            var excel = new ExcelHelper(Path.Combine(_folder, "names.xlsx"), false);
            excel.CreateSheet("People", _people);

            // A repeated sheet name and any call naming an unknown sheet throw ArgumentException.
            Assert.Throws<ArgumentException>(() => excel.CreateSheet("People", _people));
            Assert.Throws<ArgumentException>(() => excel.LockCell("Other", "A1"));
            Assert.Throws<ArgumentException>(() => excel.UnlockColumn("Other", 1));
        }

        [Fact]
        public void ReadsASheetBackAsObjects()
        {
            string path = Path.Combine(_folder, "people.xlsx");
            var writer = new ExcelHelper(path, false);
            writer.CreateSheet("People", "Our people", _people);
            writer.Save();

            var excel = new ExcelHelper(path, true);

            // The sheet was written with a title row, yet both data rows come back as objects with
            // their properties filled.
            var read = excel.GetWorksheetAsObjects<Person>("People").ToList();

            Assert.Equal(2, read.Count);
            Assert.Equal("Grace", read[0].Name);
            Assert.Equal(85, read[0].Age);
            // Exact DateTime equality shows that the time of day on the first birth date survives
            // the write and read.
            Assert.Equal(_people[0].Born, read[0].Born);
            Assert.Equal(_people[1].Born, read[1].Born);
            Assert.Throws<ArgumentException>(() => excel.GetWorksheetAsObjects<Person>("Other"));
        }

        [Fact]
        public void LaunchOpensOnlyASavedWorkbook()
        {
            var excel = new ExcelHelper(Path.Combine(_folder, "launch.xlsx"), false);
            excel.CreateSheet("People", _people);
            // Launch on a workbook that has not been saved yet is expected to return without
            // throwing.
            excel.Launch();
            excel.Save();

            // Walks up from the test output folder to the folder holding stubs/xdg-open. That
            // folder is then put first on PATH, so the xdg-open found there is the one Launch
            // runs.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "xdg-open")))
                root = root.Parent;
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs") + Path.PathSeparator + path);
            try
            {
                excel.Launch();
            }
            finally
            {
                // PATH is restored in finally, so later tests see the original search path even if
                // Launch throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Its property names match the table headers When, Value and Count, which the table
        /// conversion maps by name.
        /// </summary>
        public class Measure
        {
            public DateTime When { get; set; }
            public double Value { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void ConvertsSerialDatesAcrossTheLeapYearRule()
        {
            using (var helper = new EPPlusHelper())
            {
                var ws = helper.CreateSheet("Dates");
                ws.Cells["A1"].Value = "When";
                ws.Cells["B1"].Value = "Value";
                // Serials 59 and 61 must map to consecutive calendar days, because the 1900 serial
                // system counts a leap day at 60 that the calendar lacks. The fraction in 1.5
                // becomes the time of day, noon.
                double[] serials = { 59, 61, 1.5 };
                for (int i = 0; i < serials.Length; i++)
                {
                    ws.Cells[i + 2, 1].Value = serials[i];
                    ws.Cells[i + 2, 2].Value = 2.5;
                }
                ws.Cells["C1"].Value = "Count";
                // Only the second data row has a Count. The empty cells in rows 2 and 4 must leave
                // Count at its default of 0.
                ws.Cells["C3"].Value = 7d;
                // The range takes in the header row and three data rows, so three objects come
                // back.
                ws.Tables.Add(ws.Cells["A1:C4"], "Dates");
                helper.CreateSheet("Empty");

                var read = helper.GetTableAsObjects<Measure>("Dates").ToList();

                Assert.Equal(new DateTime(1900, 2, 28), read[0].When);
                Assert.Equal(new DateTime(1900, 3, 1), read[1].When);
                Assert.Equal(new DateTime(1900, 1, 1, 12, 0, 0), read[2].When);
                Assert.Equal(2.5, read[0].Value);
                Assert.Equal(0, read[0].Count);
                Assert.Equal(7, read[1].Count);
                // A sheet with no table named like the request throws ArgumentException.
                Assert.Throws<ArgumentException>(() => helper.GetTableAsObjects<Measure>("Empty"));

                ws.Cells["A2"].Value = 0.5;
                // A date serial below 1 makes the conversion throw. ToList enumerates the result
                // so the failure happens inside Assert.Throws.
                Assert.Throws<ArgumentException>(() => ws.Tables[0].ConvertTableToObjects<Measure>().ToList());
            }
        }

        [Fact]
        public void DrawsOnAWorksheet()
        {
            string image = Path.Combine(_folder, "dot.png");
            using (var bitmap = new Bitmap(4, 4))
                bitmap.Save(image);

            using (var package = new ExcelPackage())
            {
                var ws = package.Workbook.Worksheets.Add("Drawn");
                ws.AddComment(3, 2, "note", "Ada");
                ExcelPicture picture = ws.AddImage(4, 1, image);
                var shape = ws.AddCustomShape(2, 5, eShapeStyle.Rect, "box");
                var chart = ws.AddChart("chart", eChartType.Pie);
                ws.AddList(1, 10, new List<Person>());

                // The comment added with arguments 3 and 2 is found at C2, so AddComment takes the
                // column before the row.
                Assert.Equal("note", ws.Cells["C2"].Comment.Text);
                // The expected names are the prefix followed by the second and then the first
                // position argument: (4, 1) gives pic14 and (2, 5) gives cs52.
                Assert.Equal("pic14", picture.Name);
                Assert.Equal(4, picture.From.Column);
                Assert.Equal("cs52", shape.Name);
                Assert.Equal("box", shape.RichText[0].Text);
                Assert.Equal("chart", chart.Name);
                // The picture, shape and chart count as drawings. The cell comment does not.
                Assert.Equal(3, ws.Drawings.Count);
                Assert.Empty(ws.Tables);
                // An empty list adds no table and writes nothing at row 10, column 1.
                Assert.Null(ws.Cells[10, 1].Value);
            }
        }
    }
}
