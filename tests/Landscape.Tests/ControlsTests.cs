using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using DRABETRO.UI.Controls;
using Xunit;

namespace Landscape.Tests
{
    // The report viewer's PDF export (PrintPDF): the HTML goes to the converter on stdin, the PDF comes back on stdout.
    // A shell script stands in for wkhtmltopdf: it prints its arguments, then copies stdin.
    public class ControlsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ControlsTests_" + Guid.NewGuid().ToString("N"));

        public ControlsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Converter(string body)
        {
            string path = Path.Combine(_dir, "converter.sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // File.WriteAllText leaves the script without the execute bit, so the converter could
            // not be started. Waiting for chmod makes sure the bit is set before WritePDF runs the
            // script.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        [Fact]
        public void PdfExportSendsTheHtmlToTheConverterAndKeepsItsOutput()
        {
            AppGlobal.Browsers.Html2PdfConverter = Converter("echo \"$@\"; cat");
            var output = new MemoryStream();

            PrintPDF.WritePDF("<p>£5</p>", output, new System.Drawing.Size(210, 297), 10, "--grayscale");

            string written = Encoding.UTF8.GetString(output.ToArray());
            // The page size goes in millimetres, then the caller's extra arguments, then "- -" so
            // the converter reads HTML on stdin and writes the PDF to stdout.
            Assert.Contains("--page-width 210mm --page-height 297mm --grayscale - -", written);
            // The '£' reaches the converter as the entity &pound;, not as raw UTF-8 bytes.
            Assert.Contains("<p>&pound;5</p>", written);
        }

        [Fact]
        public void AQuotedValueEndsAtItsClosingQuote()
        {
            // the report query's connection (fcSql) reads the session's connection string, which quotes a value holding ';'
            var connection = new fcSqlConnectionString("Data Source=srv;Password=\"a;b\";Initial Catalog=Landscape");

            Assert.Equal("a;b", connection.Password);
            Assert.Equal("Landscape", connection.Database);
        }
    }
}
