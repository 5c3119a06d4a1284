using CECommon.Logging;
using CEActPdfTagging.Helpers;
using foxit.addon.accessibility;
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.objects;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CEActPdfTagging.Engines
{
    /// <summary>
    /// Adds automatic structure tags to an untagged PDF and writes the result to a new file.
    /// </summary>
    class FoxitTagger
    {
        internal string Tag(string inputFile)
        {
            try
            {
                // Output name gets a "_tgf" suffix, e.g. "report.pdf" becomes "report_tgf.pdf"
                // beside the input.
                string outputFile = Path.Combine(Path.GetDirectoryName(inputFile), Path.GetFileNameWithoutExtension(inputFile) + "_tgf" + ".pdf");

                using (PDFDoc doc = new PDFDoc(inputFile))
                {
                    // Null means the document is opened without a password.
                    doc.Load(null);

                    // Already tagged input is returned unchanged, which tells the caller no new
                    // file was made.
                    if (doc.IsTaggedPDF()) return inputFile;

                    using (TaggedPDF taggedPDF = new TaggedPDF(doc))
                    {
                        taggedPDF.SetCallback(new TaggedPDFCallbackImpl());
                        // Tagging is progressive; the loop keeps calling Continue until the state
                        // leaves e_ToBeContinued, either finished or failed.
                        Progressive progress = taggedPDF.StartTagDocument(null);
                        Progressive.State state = Progressive.State.e_ToBeContinued;
                        while (state == Progressive.State.e_ToBeContinued)
                        {
                            state = progress.Continue();
                        }
                        // A failed auto-tagging is not saved as tagged output.
                        if (state == Progressive.State.e_Error) throw new Exception("Auto-tagging failed");
                    }

                    // Set language
                    PDFDictionary cat = doc.GetCatalog();
                    // Dutch is set only when the catalog has no language, so an existing Lang
                    // entry is kept.
                    if (cat.GetElement("Lang") == null)
                    {
                        cat.SetAtString("Lang", "nl-NL");
                    }

                    /*
                     * Saving as compressed version of PDF1.5 or equivalent to the latest PDF 2.0 fails when running as Windows service.
                     * Reasons are unknown but may be related to runtimes not being copied to the Foxit library directory.
                     */
                    doc.SaveAs(outputFile, (int)PDFDoc.SaveFlags.e_SaveFlagNormal);

                }

                return outputFile;

            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
