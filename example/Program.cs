// The start: does the host program's part and no more. Loads the settings profile, puts each file
// into a document of its own, runs PdfTagger and prints each document's media file.
using CEActPdfTagging;
using CEActPdfTagging.Settings;
using CECommon.Interfaces;
using CECommon.Logging;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Example
{
    /// <summary>
    /// Prints each progress message as it comes.
    /// </summary>
    class ConsoleProgress : IProgress<ProgressMessage>
    {
        public void Report(ProgressMessage value)
        {
            Console.WriteLine($"{value.Type}: {value.Message}");
        }
    }

    /// <summary>
    /// The documents that the host hands to the activity.
    /// </summary>
    class DocumentProcess : IDocumentProcess
    {
        public IList<WorkflowDocument> CurrentExportDocuments { get; } = new List<WorkflowDocument>();
    }

    static class Program
    {
        /// <summary>
        /// Usage: settings.xml FILE...
        /// </summary>
        static int Main(string[] args)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(args[0]);
            PdfTaggingSettings settings = (PdfTaggingSettings)new PdfTaggingSettings().LoadFromXml(xml.DocumentElement, false);

            DocumentProcess process = new DocumentProcess();
            foreach (string file in args.Skip(1))
            {
                WorkflowDocument doc = new WorkflowDocument { UserFileName = Path.GetFileNameWithoutExtension(file) };
                doc.Media.Add(new WorkflowMedia { FileName = file });
                process.CurrentExportDocuments.Add(doc);
            }

            using (PdfTagger tagger = new PdfTagger(new ConsoleProgress(), 1, CancellationToken.None))
            {
                try
                {
                    tagger.Execute(process, settings, null);
                }
                catch (Exception x)
                {
                    Console.WriteLine(x.Message);
                    return 1;
                }
            }

            foreach (WorkflowDocument doc in process.CurrentExportDocuments)
            {
                Console.WriteLine(doc.Media[0].FileName);
            }
            return 0;
        }
    }
}
