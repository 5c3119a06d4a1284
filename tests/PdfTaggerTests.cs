/*
 * Drives PdfTagger through Execute the way a host does: each test writes PDFs into its own
 * temporary folder with iTextSharp, wraps them in WorkflowDocuments, runs the tagger with a
 * progress sink that keeps every message, and then reads the output files back to check the
 * catalog, document info and XMP. The folder is made per instance and deleted in Dispose. xUnit
 * builds a new instance for each test, so directory listings only see what one test wrote. Bad
 * input shows up in two ways: as an exception thrown out of Execute, or as Error progress messages
 * while the run goes on.
 */
using CEActPdfTagging;
using CEActPdfTagging.Settings;
using CECommon.Interfaces;
using CECommon.Logging;
using CECommon.Structures;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace CEActPdfTagging.Tests
{
    /// <summary>
    /// Runs PdfTagger as the host does, on PDFs written into a temporary folder.
    /// </summary>
    public class PdfTaggerTests : IDisposable
    {
        /// <summary>
        /// Keeps every report so that a test can count and inspect them after Execute returns; an
        /// empty list means nothing was reported.
        /// </summary>
        class ListProgress : List<ProgressMessage>, IProgress<ProgressMessage>
        {
            public void Report(ProgressMessage value) => Add(value);
        }

        class DocumentProcess : IDocumentProcess
        {
            public IList<WorkflowDocument> CurrentExportDocuments { get; } = new List<WorkflowDocument>();
        }

        private const string PdfUaNs = "http://www.aiim.org/pdfua/ns/id/";
        /// <summary>
        /// Each test gets a fresh folder, which the Directory.GetFiles equality checks rely on.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly ListProgress progress = new ListProgress();

        public void Dispose()
        {
            // The recursive delete also removes the tagged outputs and log files that the tagger
            // left beside the sources.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes an untagged PDF of the given pages, with an optional /Lang and XMP metadata.
        /// </summary>
        private string WritePdf(string name, int pages, string lang = null, string xmp = null)
        {
            string path = Path.Combine(dir, name);
            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                Document document = new Document();
                PdfWriter writer = PdfWriter.GetInstance(document, output);
                // Putting /Lang into the catalog before any tagging lets a test check that a
                // language already present is kept.
                if (lang != null) writer.ExtraCatalog.Put(PdfName.Lang, new PdfString(lang));
                // Raw XMP bytes let a test write a file that already declares PDF/UA before it is
                // run.
                if (xmp != null) writer.XmpMetadata = Encoding.UTF8.GetBytes(xmp);
                document.Open();
                for (int page = 1; page <= pages; page++)
                {
                    document.NewPage();
                    document.Add(new Paragraph($"Page {page}"));
                }
                document.Close();
            }
            return path;
        }

        private static WorkflowDocument Doc(params string[] files)
        {
            // The title comes from the first file, so "a.pdf" gives "a title", which the tests
            // later expect in both /Title and dc:title.
            WorkflowDocument doc = new WorkflowDocument { UserFileName = Path.GetFileNameWithoutExtension(files[0]) + " title" };
            doc.Media.AddRange(files.Select(file => new WorkflowMedia { FileName = file }));
            return doc;
        }

        private bool Run(PdfTaggingTypes type, params WorkflowDocument[] docs)
        {
            DocumentProcess process = new DocumentProcess();
            // Order is kept, so docs[i] is the i-th document the tagger sees.
            docs.ToList().ForEach(process.CurrentExportDocuments.Add);
            using (PdfTagger tagger = new PdfTagger(progress, 7, CancellationToken.None))
            {
                // Only the tagging type is set; the profile Name stays null.
                return tagger.Execute(process, new PdfTaggingSettings { PdfTaggingType = type }, null);
            }
        }

        private static string XmpValue(PdfReader reader, string ns, string name)
        {
            XmlDocument xmp = new XmlDocument();
            xmp.Load(new MemoryStream(reader.Metadata));
            // Matches by local name and namespace URI, so the prefix the writer chose does not
            // matter.
            return xmp.SelectSingleNode($"//*[local-name()='{name}' and namespace-uri()='{ns}']")?.InnerText;
        }

        [Fact]
        public void TagsBatchToPdfUaAndEchoesReports()
        {
            WorkflowDocument[] docs = { Doc(WritePdf("a.pdf", 2)), Doc(WritePdf("b.PDF", 1)) };
            TextWriter console = Console.Out;
            StringWriter echoed = new StringWriter();
            // Captures what the tagger echoes to the console; the finally block restores the real
            // writer even when Execute throws.
            Console.SetOut(echoed);
            try
            {
                Assert.True(Run(PdfTaggingTypes.FoxitPdf, docs));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Empty(progress);
            foreach ((WorkflowDocument doc, string name, int pages) in new[] { (docs[0], "a", 2), (docs[1], "b", 1) })
            {
                // The naming is traced as a.pdf to a_tgf.pdf (tagged) and then a_tgf_tgfa.pdf
                // (converted), and the log takes the intermediate name plus "_log.txt". "b.PDF"
                // shows that an upper-case extension is accepted.
                Assert.Equal(Path.Combine(dir, name + "_tgf_tgfa.pdf"), doc.Media[0].FileName);
                Assert.True(File.Exists(Path.Combine(dir, name + "_tgf.pdf_log.txt")));
                PdfReader reader = new PdfReader(doc.Media[0].FileName);
                PdfDictionary catalog = reader.Catalog;
                Assert.True(catalog.GetAsDict(PdfName.Markinfo).GetAsBoolean(PdfName.Marked).BooleanValue);
                PdfDictionary structure = (PdfDictionary)PdfReader.GetPdfObject(catalog.GetAsDict(PdfName.Structtreeroot).Get(PdfName.K));
                Assert.Equal(pages, structure.GetAsArray(PdfName.K).Size);
                // The source files had no /Lang, so this is the language the run supplies.
                Assert.Equal("nl-NL", catalog.GetAsString(PdfName.Lang).ToUnicodeString());
                Assert.True(catalog.GetAsDict(PdfName.Viewerpreferences).GetAsBoolean(PdfName.Displaydoctitle).BooleanValue);
                Assert.Equal(name + " title", reader.Info["Title"]);
                Assert.Equal(name + " title", XmpValue(reader, "http://purl.org/dc/elements/1.1/", "title"));
                Assert.Equal("1", XmpValue(reader, PdfUaNs, "part"));
            }
            // Page indices start at zero: a.pdf reports indices 0 and 1 and b.pdf reports 0, so
            // index 1 can only be a's second page, and there are three Region reports in all.
            Assert.Contains("Page Index:1 , ReportCategory:Region , ReportConfidence:High , Rect: [0, 842, 595, 0]", echoed.ToString());
            // Splitting on the phrase gives one more piece than there are occurrences.
            Assert.Equal(3, echoed.ToString().Split("ReportCategory:Region").Length - 1);
        }

        [Fact]
        public void KeepsLanguageOfItsOwn()
        {
            WorkflowDocument doc = Doc(WritePdf("english.pdf", 1, lang: "en-GB"));
            Run(PdfTaggingTypes.FoxitPdf, doc);

            Assert.Equal("en-GB", new PdfReader(doc.Media[0].FileName).Catalog.GetAsString(PdfName.Lang).ToUnicodeString());
        }

        [Fact]
        public void LeavesWhatIsAlreadyDone()
        {
            WorkflowDocument tagged = Doc(WritePdf("done.pdf", 1));
            Run(PdfTaggingTypes.FoxitPdf, tagged);
            string taggedFile = tagged.Media[0].FileName;
            string[] before = Directory.GetFiles(dir);
            // A second run on a document that is already tagged must keep its media path and write
            // no new files.
            Run(PdfTaggingTypes.FoxitPdf, tagged);
            Assert.Equal(taggedFile, tagged.Media[0].FileName);
            Assert.Equal(before, Directory.GetFiles(dir));

            // The XMP declares PDF/UA part 1 on an untagged file, so tagging still happens but the
            // conversion step is skipped: ua_tgf.pdf exists and no _tgfa file is written.
            string xmp = $"<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description rdf:about=\"\" xmlns:pdfuaid=\"{PdfUaNs}\"><pdfuaid:part>1</pdfuaid:part></rdf:Description></rdf:RDF></x:xmpmeta>";
            WorkflowDocument declared = Doc(WritePdf("ua.pdf", 1, xmp: xmp));
            Run(PdfTaggingTypes.FoxitPdf, declared);
            Assert.Equal(Path.Combine(dir, "ua_tgf.pdf"), declared.Media[0].FileName);
            Assert.True(File.Exists(declared.Media[0].FileName));
            Assert.False(File.Exists(Path.Combine(dir, "ua_tgf_tgfa.pdf")));
        }

        [Fact]
        public void RefusesWhatCannotBeTagged()
        {
            string pdf = WritePdf("c.pdf", 1);
            // Two media files in one document are refused; Assert.Throws needs the exact type
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => Run(PdfTaggingTypes.FoxitPdf, Doc(pdf, pdf)));
            // c.txt is never created, so the refusal must come from the extension before any file
            // is opened.
            Assert.Equal("Pdf Tagging can only be applied to PDF", Assert.Throws<Exception>(() => Run(PdfTaggingTypes.FoxitPdf, Doc(Path.Combine(dir, "c.txt")))).Message);
            // The message carries the numeric value of the unknown type.
            Assert.Equal("Unhandled Pdftagging type: 1", Assert.Throws<Exception>(() => Run((PdfTaggingTypes)1, Doc(pdf))).Message);
            // Refused runs must leave nothing behind but the source PDF.
            Assert.Equal(new[] { pdf }, Directory.GetFiles(dir));
        }

        [Fact]
        public void PdfThatCannotBeReadOrTaggedGivesOneErrorAndRunGoesOn()
        {
            string broken = Path.Combine(dir, "broken.pdf");
            File.WriteAllText(broken, "not a PDF");
            // A PDF with no pages: the auto-tagging ends in its error state.
            string empty = Path.Combine(dir, "empty.pdf");
            File.WriteAllText(empty, "%PDF-1.4\n1 0 obj <</Type /Catalog /Pages 2 0 R>> endobj\n2 0 obj <</Type /Pages /Kids [] /Count 0>> endobj\ntrailer <</Root 1 0 R>>\n%%EOF\n");
            WorkflowDocument[] docs = { Doc(broken), Doc(empty), Doc(WritePdf("next.pdf", 1)) };

            // A document that fails is reported, not thrown, so Execute still returns true.
            Assert.True(Run(PdfTaggingTypes.FoxitPdf, docs));

            // One error for each of the two unusable files.
            Assert.Equal(2, progress.Count);
            foreach (ProgressMessage message in progress)
            {
                Assert.Equal(ProgressTypes.Error, message.Type);
                Assert.StartsWith("Error tagging PDF: ", message.Message);
                Assert.EndsWith("No tagging is applied.", message.Message);
            }
            // Documents that failed keep their original media path, while the following document
            // is still tagged and converted.
            Assert.Equal(broken, docs[0].Media[0].FileName);
            Assert.Equal(empty, docs[1].Media[0].FileName);
            Assert.False(File.Exists(Path.Combine(dir, "empty_tgf.pdf")));
            Assert.Equal(Path.Combine(dir, "next_tgf_tgfa.pdf"), docs[2].Media[0].FileName);
        }

        [Fact]
        public void SettingsSurviveXmlRoundTrip()
        {
            XmlDocument xml = new XmlDocument();
            // The element takes the full type name, and the enum is written as integer text.
            XmlElement saved = new PdfTaggingSettings { Name = "Profile", PdfTaggingType = (PdfTaggingTypes)3 }.SaveToXml(xml);

            Assert.Equal("CEActPdfTagging.Settings.PdfTaggingSettings", saved.Name);
            Assert.Equal("3", saved["PdfTaggingType"].InnerText);
            PdfTaggingSettings loaded = (PdfTaggingSettings)new PdfTaggingSettings().LoadFromXml(saved, false);
            Assert.Equal((PdfTaggingTypes)3, loaded.PdfTaggingType);
            Assert.Equal("Profile", loaded.Name);
        }
    }
}
