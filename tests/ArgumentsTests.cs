/*
 * Checks how Arguments parses command-line tokens: the name forms and quoting it accepts,
 * case-insensitive lookup, the string form that drops the program name, and queries over several
 * names at once.
 */
using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void ParsesEachNameForm()
        {
            // Covers a dash name followed by a quoted value, the slash-colon and
            // double-dash-equals forms with their quotes stripped, and a bare flag that exists but
            // has no value.
            var args = new Arguments(new[] { "-file", "\"a b.xlsx\"", "/mode:fast", "--level='3'", "-quiet" });

            Assert.Equal("a b.xlsx", args["file"]);
            Assert.Equal("fast", args["MODE"]);
            Assert.Equal("3", args["Level"]);
            Assert.True(args.Exists("quiet"));
            Assert.False(args.HasValue("quiet"));
            Assert.False(args.Exists("missing"));
            Assert.Null(args["missing"]);
            // When a name is repeated in a different case, the last value given is kept.
            Assert.Equal("2", new Arguments(new[] { "-a", "1", "-A", "2" })["a"]);
        }

        [Fact]
        public void StringFormSkipsTheProgramName()
        {
            // The first token is taken as the program name and skipped, and a double-quoted value
            // with a space stays one value.
            var args = new Arguments("prog.exe -file \"my file.xlsx\" -v");

            Assert.False(args.Exists("prog.exe"));
            Assert.Equal("my file.xlsx", args["file"]);
            Assert.True(args.Exists("v"));
            Assert.False(new Arguments("").Exists("file"));
        }

        [Fact]
        public void GroupFormsAndFirst()
        {
            var args = new Arguments(new[] { "-a", "1", "-b" });

            Assert.True(args.Exists(true, "a", "b"));
            Assert.False(args.Exists(true, "a", "c"));
            Assert.True(args.Exists(false, "c", "b"));
            Assert.False(args.Exists(false, "c", "d"));
            // With true every name needs a value, so the bare -b makes this false. First skips -b
            // for the same reason and returns the value of -a.
            Assert.False(args.HasValue(true, "a", "b"));
            Assert.True(args.HasValue(false, "b", "a"));
            Assert.False(args.HasValue(false, "b", "c"));
            Assert.Equal("1", args.First("b", "c", "a"));
            Assert.Null(args.First("b", "c"));
        }
    }
}
