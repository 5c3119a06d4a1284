/*
 * Runs PDF tagging as a workflow activity. Every export document must carry exactly one PDF file,
 * which is first auto-tagged with Foxit. When that made a new file, it is also converted to PDF/UA
 * with Aspose. The media entry is updated to the latest output path.
 */
using CEActPdfTagging.Engines;
using CEActPdfTagging.Settings;
using CECommon.Interfaces;
using CECommon.Logging;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.IO;
using System.Threading;

namespace CEActPdfTagging
{
    public class PdfTagger : IActivity
    {
        IProgress<ProgressMessage> progress;
        CancellationToken ct;
        int processId;

        public PdfTagger(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        public bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop)
        {
            PdfTaggingSettings settings = baseSettings as PdfTaggingSettings;

            foreach (WorkflowDocument doc in docProcess.CurrentExportDocuments)
            {
                // A document with zero or several media files, or a non-PDF file, throws and stops
                // the loop. Documents earlier in the list keep their tagged files, while later
                // ones are not touched.
                if (doc.Media.Count != 1)
                {
                    throw new Exception("Zone erasing is not supported for documents with multiple media. Please merge media first.");

                }
                else
                {
                    // The extension check ignores case and dots, so "scan.Pdf" gives "PDF" and
                    // passes.
                    if (Path.GetExtension(doc.Media[0].FileName).ToUpper().Replace(".", "").Equals("PDF"))
                    {
                        TagPdf(settings, doc);
                    }
                    else
                    {
                        throw new Exception("Pdf Tagging can only be applied to PDF");
                    }
                }
            }

            return true;
        }

        private void TagPdf(PdfTaggingSettings settings, WorkflowDocument doc)
        {
            // An undefined tagging type throws from outside the try, so unlike tagging errors it
            // is not turned into a progress message.
            if (settings.PdfTaggingType == PdfTaggingTypes.FoxitPdf)
            {
                try
                {
                    string inputFile = doc.Media[0].FileName;
                    doc.Media[0].FileName = new FoxitTagger().Tag(doc.Media[0].FileName);

                    // Foxit returns the input path unchanged when the PDF is already tagged. In
                    // that case the Aspose step is skipped and the media entry stays as it was.
                    if (inputFile.Equals(doc.Media[0].FileName) == false)
                    {
                        // The media entry takes the Aspose output path, which equals the Foxit
                        // output when the PDF was already PDF/UA compliant.
                        doc.Media[0].FileName = new AsposeTagger().Tag(doc.Media[0].FileName, doc.UserFileName);
                    }

                }
                catch (Exception x)
                {
                    // Tagging errors are reported as progress errors and do not stop the loop. If
                    // Aspose throws, the media entry already points at the Foxit output, which is
                    // kept.
                    progress.Report(new ProgressMessage($"Error tagging PDF: {x.Message}. No tagging is applied.", processId, ProgressTypes.Error));
                }
            }
            else
            {
                throw new Exception($"Unhandled Pdftagging type: {settings.PdfTaggingType.ToString()}");
            }
        }


        public void Dispose()
        {
        }
    }
}
