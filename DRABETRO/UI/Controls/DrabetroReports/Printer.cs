/*
 * Converts an HTML string into a PDF file by piping it into an external converter process and
 * waiting for that process to finish. A timeout or a non-zero exit code surfaces as an
 * IOException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;

namespace DRABETRO.UI.Controls.DrabetroReports
{
    public static class Printer
    {
        // The HTML is sent directly to wkhtmltopdf on stdin, without writing a temporary file.
        public static void WritePDF(string html, string pdfFile, Size pageSize)
        {
            // Replacing the pound sign before encoding makes it reach the converter as an ASCII
            // entity rather than as a two-byte UTF-8 sequence.
            html = html.Replace("£", "&pound;");  // http://www.wkhtmltopdf.org/usage/wkhtmltopdf.txt line 336

            Process process;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Shell execution must be off for the standard streams to be redirected.
            startInfo.UseShellExecute = false;
            startInfo.FileName = AppGlobal.Browsers.Html2PdfConverter;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            // The lone "-" before the quoted output path makes the converter read its input from
            // standard input. Sizes use the invariant culture, so a width of 210.5 is written with
            // a dot in any locale. An empty Size leaves out both options, and the converter's
            // default page size applies.
            startInfo.Arguments = // Use --disable-smart-shrinking as I don't trust it to define page breaks.
                                  "-q -n --disable-smart-shrinking " + // -q == --quiet == only show errors; -n == no remote web
                                  (pageSize.IsEmpty ?
                                        "" :
                                        "--page-width "  + pageSize.Width.ToString(CultureInfo.InvariantCulture)  + "mm " +
                                        "--page-height " + pageSize.Height.ToString(CultureInfo.InvariantCulture) + "mm") +
                                  " - \"" + pdfFile + "\"";

            process = Process.Start(startInfo);

            try
            {
                // UTF8Encoding(false) writes no byte order mark, so the first bytes the converter
                // reads are the HTML itself.
                StreamWriter input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
                input.AutoFlush = true;
                input.Write(html);
                // Closing the writer ends standard input, which marks the end of the HTML before
                // the wait begins.
                input.Close();
                // The wait lasts at most 15000 ms. A process still running after that is killed
                // and the call fails.
                if (!process.WaitForExit(15000))
                {
                    process.Kill();
                    throw new IOException("PDF conversion did not finish in time.");
                }
                if (process.ExitCode != 0)
                    throw new IOException("PDF conversion failed with exit code " + process.ExitCode + ".");
            }
            finally
            {
                process.Close();
                process.Dispose();
            }
        }
    }
}
