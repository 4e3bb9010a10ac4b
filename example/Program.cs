/*
 * Writes a two-row member list to a titled worksheet in the workbook named by the -file argument,
 * then saves it. It then reopens the saved file to read the rows back as objects, prints them, and
 * asks the writing helper to open the workbook. Without a -file value it prints usage and returns
 * 1.
 */
using System;
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;

namespace Example
{
    public class Member
    {
        public string Name { get; set; }
        public int Visits { get; set; }
        public DateTime Joined { get; set; }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var arguments = new Arguments(args);
            // HasValue is used rather than Exists, so a bare -file flag with nothing after it
            // still gets the usage message.
            if (!arguments.HasValue("file"))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- -file <workbook.xlsx>");
                return 1;
            }

            string file = arguments["file"];
            var members = new List<Member>
            {
                new Member { Name = "Ada", Visits = 12, Joined = new DateTime(2024, 3, 1) },
                new Member { Name = "Alan", Visits = 7, Joined = new DateTime(2025, 11, 20) },
            };

            var writer = new ExcelHelper(file, false);
            writer.CreateSheet("Members", "Our members", members);
            writer.Save();

            // This second helper is built with true on the file that was just saved, so the saved
            // rows are read back.
            var reader = new ExcelHelper(file, true);
            foreach (var member in reader.GetWorksheetAsObjects<Member>("Members"))
                Console.WriteLine($"{member.Name}\t{member.Visits}\t{member.Joined:yyyy-MM-dd}");

            writer.Launch();
            return 0;
        }
    }
}
