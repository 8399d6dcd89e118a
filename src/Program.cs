/*
 * Builds one JavaScript bundle from index.js in the application's base directory. Each line
 * holding a FastPack.require("name"); call has that call replaced by the named file's text, which
 * StringReplace expands the same way by calling itself. Main writes the result to a new .js file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace FastPack
{
    class Program
    {
        private const string indexJs = "index.js";
        private const string keyWord = "FastPack.require";
        /// <summary>
        /// The lookbehind and lookahead keep only the quoted name in the match, so
        /// FastPack.require("lib/a.js"); yields lib/a.js. A name stops at the first whitespace.
        /// </summary>
        private const string reg = "(?<=FastPack.require\\(\")\\S+?(?=\"\\);)";
        static readonly string exepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        /// <summary>
        /// Returns the file's text with its require calls inlined, each line ending in a newline
        /// from AppendLine.
        /// </summary>
        private static string StringReplace(string filePath) {
            var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(file, Encoding.UTF8);
            StringBuilder sb = new StringBuilder();
            while (!reader.EndOfStream) {
                string line = reader.ReadLine();
                // This substring test skips the regex for lines without the keyword.
                if (line.IndexOf(keyWord) < 0) {
                    sb.AppendLine(line);
                    continue;
                }
                var match = Regex.Match(line, reg);
                if (!match.Success) {
                    sb.AppendLine(line);
                    continue;
                }
                // The pattern has no capture groups, so Groups holds only group 0 and the body
                // runs once, resolving the first require on the line.
                for (int i = 0; i < match.Groups.Count; i++) {
                    string name = match.Groups[i].Value;
                    Console.WriteLine("replace " + name);
                    // The path is the base directory plus the name, so names are relative to it.
                    line = line.Replace("FastPack.require(\"" + name + "\");", StringReplace(exepath + name));
                    sb.AppendLine(line);
                }
            }
            reader.Dispose();
            reader.Close();
            file.Close();
            return sb.ToString();
        }

        static void Main(string[] args)
        {

            var file = new FileStream(exepath + indexJs, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(file, Encoding.UTF8);
            StringBuilder sb = new StringBuilder();
            while (!reader.EndOfStream) {
                string line = reader.ReadLine();
                if (line.IndexOf(keyWord) < 0) {
                    sb.AppendLine(line);
                    continue;
                }
                var match = Regex.Match(line, reg);
                if (!match.Success) {
                    sb.AppendLine(line);
                    continue;
                }
                for (int i = 0; i < match.Groups.Count; i++) {
                    string name = match.Groups[i].Value;
                    Console.WriteLine("replace " + name);
                    line = line.Replace("FastPack.require(\"" + name + "\");", StringReplace(exepath + name));
                    sb.AppendLine(line);
                }
            }
            // ToFileTime gives the current time in 100-nanosecond ticks, so each run writes a
            // differently named bundle next to index.js.
            FileStream newFile = new FileStream(exepath + DateTime.Now.ToFileTime() + ".js", FileMode.OpenOrCreate, FileAccess.Write);
            StreamWriter streamWrite = new StreamWriter(newFile);
            try {
                streamWrite.Write(sb);
            } finally {
                if (streamWrite != null) {
                    streamWrite.Close();
                }
            }
        }
    }
}
