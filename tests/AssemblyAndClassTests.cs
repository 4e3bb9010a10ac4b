using System;
using System.IO;
using System.Reflection;
using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class AssemblyAndClassTests
    {
        private static readonly Assembly TestAssembly = typeof(AssemblyAndClassTests).Assembly;

        [Fact]
        public void ReportsPathVersionAndCopyright()
        {
            // The path helpers return the containing folder, not the file. Called from here, the
            // calling assembly is the test assembly, while the executing one is the helper
            // library.
            string folder = Path.GetDirectoryName(TestAssembly.Location);
            Assert.Equal(folder, TestAssembly.GetAssemblyPath());
            Assert.Equal(folder, AssemblyHelper.GetCallingAssemblyPath());
            Assert.Equal(Path.GetDirectoryName(typeof(AssemblyHelper).Assembly.Location), AssemblyHelper.GetExecutingAssemblyPath());
            Assert.Equal(TestAssembly.GetName().Version.ToString(), TestAssembly.GetAssemblyVersion());
            Assert.Equal(TestAssembly.GetName().Version.ToString(), AssemblyHelper.GetCallingAssemblyVersion());
            Assert.Contains("Microsoft", typeof(object).Assembly.GetAssemblyCopyright());
        }

        [Fact]
        public void CopyrightWithoutTheAttribute()
        {
            Assert.Equal(string.Empty, TestAssembly.GetAssemblyCopyright());
            Assert.Equal(string.Empty, AssemblyHelper.GetCallingAssemblyCopyright());

            var info = AssemblyHelper.GetAppInfo(TestAssembly);
            Assert.Equal(TestAssembly.GetName().Name, info.Name);
            Assert.Equal(TestAssembly.Location, info.Path);
            Assert.Equal($"Copyright (C) {DateTime.Now.Year} Northwind Labs", info.Copyright);
        }

        [Fact]
        public void QuickHashCodeSkipsNullsAndKeepsOrder()
        {
            // unchecked lets the overflowing constant product wrap instead of failing to compile.
            // Nulls in the argument list must leave the hash unchanged, and swapping values must
            // change it.
            Assert.Equal(unchecked(63689 * 378551 + 2), ClassHelper.QuickHashCode(1, 2));
            Assert.Equal(ClassHelper.QuickHashCode(1, 2), ClassHelper.QuickHashCode(null, 1, null, 2));
            Assert.NotEqual(ClassHelper.QuickHashCode(1, 2), ClassHelper.QuickHashCode(2, 1));
        }
    }
}
