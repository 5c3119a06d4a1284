using CECommon.Logging;
using foxit.common;
using foxit.pdf;
using System;
using System.IO;
using System.Text;
using Aspose.Pdf;

namespace CEActPdfTagging.Engines
{
    /// <summary>
    /// Converts a tagged PDF to PDF/UA-1 and sets its title, writing to a new file beside the
    /// input.
    /// </summary>
    class AsposeTagger
    {
        internal string Tag(string inputFile, string docTitle)
        {
            /*
             * Open document
             * Check for accessibility flag (if yes, return)
             * Convert document
             * Save as new outputfile
             * Return file
             */
            try
            {
                // Output name gets a "_tgfa" suffix, e.g. "report_tgf.pdf" becomes
                // "report_tgf_tgfa.pdf" in the same folder.
                string outputFile = Path.Combine(Path.GetDirectoryName(inputFile), Path.GetFileNameWithoutExtension(inputFile) + "_tgfa" + ".pdf");

                using (Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document(inputFile))
                {
                    // Already compliant documents are not converted or saved, and the input path
                    // is returned, which tells the caller no new file was made.
                    if (pdfDocument.IsPdfUaCompliant == false)
                    {
                        // Create PdfFormatConversionOptions object
                        PdfFormatConversionOptions options = new PdfFormatConversionOptions(Path.Combine(Path.GetDirectoryName(inputFile), Path.GetFileName(inputFile) + "_log.txt"), PdfFormat.PDF_UA_1);

                        // Convert PDF to PDF/UA format
                        pdfDocument.Convert(options);

                        // The title is set after conversion so the conversion step cannot
                        // overwrite it.
                        SetDocumentTitle(pdfDocument, docTitle);

                        // Save output file
                        pdfDocument.Save(outputFile);

                    }
                    else
                    {
                        return inputFile;
                    }
                }

                return outputFile;

            }
            catch (Exception)
            {

                throw;
            }
        }

        private static void SetDocumentTitle(Aspose.Pdf.Document pdfDoc, string title)
        {
            // some versions of PDF/UA validator, e.g. 4.13, ignores document.Info.Title attribute, so we also set
            // metadata document.Metadata["dc:title"] to make the validator happy.
            pdfDoc.Info.Title = title;
            try
            {
                // Setting the "dc" property fails when the namespace is not yet registered; the
                // catch registers the Dublin Core namespace and retries once.
                pdfDoc.Metadata["dc:title"] = title;
            }
            catch (Exception)
            {
                pdfDoc.Metadata.RegisterNamespaceUri("dc", "http://purl.org/dc/elements/1.1/");
                pdfDoc.Metadata["dc:title"] = title;
            }

        }
    }
}
