/*
 * Extension methods that put content on an EPPlus worksheet and read a worksheet table back into
 * typed objects. The writers for comments, pictures, shapes and charts anchor each item at a given
 * row and column and size it in pixels, turning pixel offsets into drawing units through
 * Pixel2EMU. AddList loads a list as a styled table with a header row, then formats and autofits
 * one column per property of T. ConvertTableToObjects goes the other way: it takes the table's
 * header row as property names, infers each column's type from its first filled data cell, and
 * fills new instances of T by reflection.
 */
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Table;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace WELVAVEX.Common.Utilities.Helpers.ExcelHelper
{
    public static class EPPlusExtensionMethods
    {
        /// <summary>
        /// Arguments come column first, then row, which is the reverse of the Cells[row, col]
        /// indexer they are passed to.
        /// </summary>
        public static ExcelComment AddComment(this ExcelWorksheet ws, int colIndex, int rowIndex, string comment, string author)
        {
            return ws.Cells[rowIndex, colIndex].AddComment(comment, author);
        }

        public static ExcelPicture AddImage(this ExcelWorksheet ws, int columnIndex, int rowIndex, string filePath)
        {
            Bitmap image = new Bitmap(filePath);
            ExcelPicture pic = null;

            if (image != null)
            {
                // The drawing name joins the row digits and then the column digits, so row 4,
                // column 2 gives "pic42".
                pic = ws.Drawings.AddPicture("pic" + rowIndex.ToString() + columnIndex.ToString(), image);
                pic.From.Column = columnIndex;
                pic.From.Row = rowIndex;

                //Pixel2EMU to compensate for the default row/column size
                pic.From.ColumnOff = Pixel2EMU(2);
                pic.From.RowOff = Pixel2EMU(2);

                // With two arguments SetSize takes width and height in pixels, so each picture is
                // scaled to 100 by 100 whatever the bitmap's own size.
                pic.SetSize(100, 100);
            }

            return pic;
        }

        /// <summary>
        /// Converts pixels to English Metric Units, the drawing unit of Office Open XML: 914400 EMU
        /// per inch at 96 pixels per inch gives 9525 per pixel, so 2 pixels is 19050.
        /// </summary>
        private static int Pixel2EMU(this int pixels)
        {
            return pixels * 9525;
        }

        public static ExcelShape AddCustomShape(this ExcelWorksheet ws, int colIndex, int rowIndex, eShapeStyle shapeStyle, string text)
        {
            var myShape = ws.Drawings.AddShape("cs" + rowIndex.ToString() + colIndex.ToString(), shapeStyle);
            myShape.From.Column = colIndex;
            myShape.From.Row = rowIndex;
            // Only the column offset is nudged, so the shape sits flush with the top edge of its
            // row.
            myShape.From.ColumnOff = Pixel2EMU(5);

            myShape.SetSize(100, 100);

            myShape.RichText.Add(text);

            return myShape;
        }

        /// <summary>
        /// Writes the list with its header at (rowIndex, colIndex) and styles one column per
        /// property of T from there rightward; a list of strings counts as a single column.
        /// </summary>
        public static void AddList<T>(this ExcelWorksheet ws, int colIndex, int rowIndex, List<T> query)
        {
            var type = typeof(T);
            int propCount;
            var pi = type.GetProperties();
            if (type == typeof(string))
                propCount = 1;
            else
                propCount = pi.Count();

            // An empty list writes no cells, but the formatting and autofit loops below still run
            // over the columns.
            if (query.Count > 0)
                //load the header row
                ws.Cells[rowIndex, colIndex].LoadFromCollection(query, true, TableStyles.Medium9);

            for (int i = 0; i < propCount; i++)
            {
                //Format dates
                Type t = pi[i].PropertyType;

                // Columns match properties by position, so property i of T sets the format of
                // worksheet column colIndex + i.
                if (t == typeof(DateTime) || t == typeof(DateTime?))
                {
                    ws.Column(i + colIndex).Style.Numberformat.Format = "dd/mm/yyyy hh:mm";
                }
                else if (t == typeof(string))
                {
                    //force as text
                    ws.Column(i + colIndex).Style.Numberformat.Format = "@";
                }
            }

            //Autofit columns for all cells
            for (int i = 0; i < propCount; i++)
            {
                // Each column is autofitted after its number format is set, so the width is
                // measured on the formatted text.
                ws.Column(i + colIndex).AutoFit();
            }
        }

        public static ExcelChart AddChart(this ExcelWorksheet ws, string name, eChartType chartType)
        {
            return ws.Drawings.AddChart(name, chartType);
        }

        public static IEnumerable<T> ConvertTableToObjects<T>(this ExcelTable table) where T : new()
        {
            // Turns an Excel 1900-system serial number into a date; serials above 60 drop one more
            // day for the nonexistent 29 February 1900 that the format counts, so 1 gives 1
            // January 1900 and 61 gives 1 March 1900.
            Func<double, DateTime> convertDateTime = excelDate =>
            {
                if (excelDate < 1)
                    throw new ArgumentException("Excel dates cannot be smaller than 0.");

                DateTime dateOfReference = new DateTime(1900, 1, 1);

                if (excelDate > 60d)
                    excelDate = excelDate - 2;
                else
                    excelDate = excelDate - 1;

                return dateOfReference.AddDays(excelDate);
            };

            // Public instance properties of T; a header must match one of these names exactly,
            // case included, to be mapped.
            List<PropertyInfo> tprops = new T().GetType().GetProperties().ToList();

            var start = table.Address.Start;
            var end = table.Address.End;

            List<ExcelRangeBase> theCells = new List<ExcelRangeBase>();

            //Add all rows
            for (int row = start.Row; row <= end.Row; row++)
            {
                for (int col = start.Column; col <= end.Column; col++)
                    theCells.Add(table.WorkSheet.Cells[row, col]);
            }

            // Cells were collected row by row and left to right, so each row group keeps column
            // order and an element's position equals its column offset in the table.
            List<IGrouping<int, ExcelRangeBase>> rows = theCells.GroupBy(cell => cell.Start.Row).ToList();

            //Assume each column's first non-blank data cell represents its data type
            List<Type> types = rows.Skip(1).First().Select((rcell, idx) => rows.Skip(1).Select(r => r.ElementAt(idx).Value).FirstOrDefault(v => v != null)?.GetType()).ToList();

            //Assume first row has the column names
            var colnames = rows.First().Select((hcell, idx) => new { Name = hcell.Value.ToString(), index = idx })
                .Where(o => tprops.Select(p => p.Name).Contains(o.Name)).ToList();

            //Everything after the header is data
            return rows.Skip(1).Select(cg => cg.Select(c => c.Value).ToList())
                .Select(row =>
                {
                    T resultObject = new T();

                    colnames.ForEach(colname =>
                    {
                        var val = row[colname.index];
                        // The type comes from the column's first non-blank data cell. A column
                        // with no value goes down the plain-copy branch, and a later non-double
                        // in a double column fails the cast.
                        var type = types[colname.index];
                        var prop = tprops.First(p => p.Name == colname.Name);

                        // Columns of any other type, such as strings, booleans or dates, are
                        // copied unchanged, so the property must accept the cell value's type or
                        // SetValue throws.
                        if (type == typeof(double))
                        {
                            // A blank cell leaves the property at its default value.
                            if (!string.IsNullOrWhiteSpace(val?.ToString()))
                            {
                                var doubleVal = (double)val;

                                // The int cast truncates toward zero, so 3.7 becomes 3.
                                if (prop.PropertyType == typeof(int))
                                    prop.SetValue(resultObject, (int)doubleVal);
                                else if (prop.PropertyType == typeof(double))
                                    prop.SetValue(resultObject, doubleVal);
                                else if (prop.PropertyType == typeof(DateTime))
                                    prop.SetValue(resultObject, convertDateTime(doubleVal));
                                else
                                    throw new NotImplementedException($"Type '{prop.PropertyType.Name}' not implemented yet!");
                            }
                        }
                        else
                        {
                            //Its a string
                            prop.SetValue(resultObject, val);
                        }
                    });

                    return resultObject;
                });
        }
    }
}
