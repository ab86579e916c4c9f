/*
 * Tests the script reading of BLBDBInfoConfig by calling its non-public ReadDBScript through
 * reflection and splitting the result on the GO pattern that the summary on Batches names. One
 * test checks how a script file splits into batches; the other checks that a missing file yields
 * null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DatabaseConInfoSetup;
using Xunit;

namespace Security.Tests.DatabaseConInfoSetup
{
    public class ScriptReadingTests
    {
        private static StringBuilder ReadDBScript(string path)
        {
            // GetMethod finds only a non-public instance method, and any exception it throws
            // reaches the test wrapped in TargetInvocationException.
            MethodInfo read = typeof(BLBDBInfoConfig).GetMethod("ReadDBScript", BindingFlags.NonPublic | BindingFlags.Instance);
            return (StringBuilder)read.Invoke(new BLBDBInfoConfig(), new object[] { path });
        }

        /// <summary>ExtecuteDBScript splits the text ReadDBScript gives on this pattern.</summary>
        private static string[] Batches(StringBuilder script)
        {
            return Regex.Split(script.ToString(), Environment.NewLine + "GO" + Environment.NewLine, RegexOptions.IgnoreCase);
        }

        [Fact]
        public void GoLinesSplitTheScriptIntoBatches()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, string.Join(Environment.NewLine, new[] {
                "CREATE TABLE t (a int)", "GO", "CREATE PROCEDURE p AS", "SELECT 'GONE' AS a", "  go  ", "SELECT 1", "go", "SELECT 2" }));
            string[] batches = Batches(ReadDBScript(path));
            File.Delete(path);

            // Four batches are expected: the GO and go lines split, the padded "  go  " line is
            // expected to split too, and 'GONE' inside a line does not split.
            Assert.Equal(4, batches.Length);
            Assert.Contains("CREATE TABLE t (a int)", batches[0]);
            Assert.Contains("SELECT 'GONE' AS a", batches[1]);
            Assert.DoesNotContain("  go  ", batches[1]);
            Assert.Contains("SELECT 1", batches[2]);
            Assert.Contains("SELECT 2", batches[3]);
        }

        [Fact]
        public void MissingScriptReadsAsNull()
        {
            Assert.Null(ReadDBScript(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    }
}
