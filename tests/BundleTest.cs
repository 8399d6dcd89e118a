/*
 * Writes a small set of script files into the test output folder, runs the FastPack program's
 * entry point with no arguments, and checks both what it prints and the single new bundle file it
 * leaves there.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace FastPack.Tests
{
    public class BundleTest
    {
        [Fact]
        public void ReplacesEachRequireWithTheExpandedFile()
        {
            string dir = AppContext.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "lib"));
            File.WriteAllText(Path.Combine(dir, "index.js"),
                "var a = 1;\nFastPack.require(\"lib/a.js\");\nx(); FastPack.require(\"c.js\"); y();\n" +
                // A line that names the keyword without a call stays as it is; of two calls on
                // one line, the first is expanded.
                "// FastPack.require('c.js');\nFastPack.require(\"c.js\");FastPack.require(\"lib/a.js\");\n");
            // A nested name resolves against the program folder, not the including file's.
            File.WriteAllText(Path.Combine(dir, "lib", "a.js"), "a();\n// FastPack.require('c.js');\nFastPack.require(\"c.js\");\n");
            File.WriteAllText(Path.Combine(dir, "c.js"), "c();\n");
            // Bundles are the script files in the folder whose names are only digits.
            Func<string[]> bundles = () => Directory.GetFiles(dir, "*.js")
                .Where(f => Path.GetFileNameWithoutExtension(f).All(char.IsDigit)).ToArray();
            // Taken before the run, so bundles left by earlier runs are not counted.
            string[] before = bundles();
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try {
                Assembly.Load("FastPack").EntryPoint.Invoke(null, new object[] { new string[0] });
            } finally {
                Console.SetOut(console);
            }

            // The outer lib/a.js is reported before the c.js nested inside it.
            Assert.Equal("replace lib/a.js\nreplace c.js\nreplace c.js\nreplace c.js\n", output.ToString());
            string bundle = Assert.Single(bundles().Except(before));
            // Text after each call, including its newline, is kept, so the nested expansion leaves
            // two blank lines.
            Assert.Equal("var a = 1;\na();\n// FastPack.require('c.js');\nc();\n\n\nx(); c();\n y();\n" +
                "// FastPack.require('c.js');\nc();\nFastPack.require(\"lib/a.js\");\n", File.ReadAllText(bundle));
        }
    }
}
