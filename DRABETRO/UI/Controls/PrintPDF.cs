/*
 * Starts the converter with all three of its streams redirected and copies its stdout into the
 * caller's stream while the HTML is written to stdin. It waits for the process to exit within the
 * timeout, and kills it and throws if it does not. The output stream is closed in every case,
 * success or failure.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace DRABETRO.UI.Controls
{
    /// <summary>
    /// Writes a report's HTML as PDF into a stream: the HTML goes to wkhtmltopdf (AppGlobal.Browsers.Html2PdfConverter)
    /// on stdin and the PDF comes back on stdout. The stream is closed at the end.
    /// </summary>
    public static class PrintPDF
    {
        public static void WritePDF(string html, Stream output, System.Drawing.Size pageSizeMm, double timeoutSeconds, string pdfArguments)
        {
            // A page size of 210×297 adds " --page-width 210mm --page-height 297mm", while an
            // empty size keeps the converter's default. The closing " - -" names stdin as input
            // and stdout as output.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = AppGlobal.Browsers.Html2PdfConverter,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = "-q -n --disable-smart-shrinking" +
                            (pageSizeMm.IsEmpty ? "" : string.Format(CultureInfo.InvariantCulture, " --page-width {0}mm --page-height {1}mm", pageSizeMm.Width, pageSizeMm.Height)) +
                            (pdfArguments == null ? "" : " " + pdfArguments) +
                            " - -"
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    // The copying starts before any input is written, so the converter's output
                    // pipe is drained while it works; stderr is drained for the same reason.
                    Task copy = process.StandardOutput.BaseStream.CopyToAsync(output);
                    process.StandardError.ReadToEndAsync();
                    // Written without a BOM, and disposing the writer closes stdin, which tells
                    // the converter that the HTML has ended; the £ sign is sent as an HTML entity.
                    using (StreamWriter input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
                        input.Write(html.Replace("£", "&pound;"));

                    // The timeout is in milliseconds, so 30 seconds becomes 30000. After exit,
                    // waiting on the copy makes sure all of the PDF is in the stream before it is
                    // closed.
                    if (process.WaitForExit((int)(timeoutSeconds * 1000)))
                        copy.Wait();
                    else
                    {
                        // After the kill the exception goes up to the caller, and the finally
                        // block still closes the output.
                        process.Kill();
                        throw new IOException("PDF conversion did not finish in time.");
                    }
                }
            }
            finally
            {
                // The caller's stream is closed here, so the caller must not use it afterwards.
                output.Close();
            }
        }
    }
}
