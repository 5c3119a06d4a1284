// Stand-in for the Foxit PDF SDK (foxit.*), which no registry here serves: only the members that
// src/ calls. Reading and writing PDFs is handed on to iTextSharp.LGPLv2.Core; the auto-tagger's
// layout analysis is not rebuilt: each page becomes one structure element.
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.objects;
using iTextSharp.text.pdf;
using System;
using System.IO;

namespace foxit.common.fxcrt
{
    /// <summary>
    /// A rectangle in PDF user space.
    /// </summary>
    public class RectF
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }
}

namespace foxit.common
{
    /// <summary>
    /// A task that runs one step per Continue call.
    /// </summary>
    public class Progressive
    {
        public enum State
        {
            e_Error,
            e_ToBeContinued,
            e_Finished,
        }

        private readonly Func<bool> step;

        /// <summary>
        /// step does one unit of work and answers whether more is to be done.
        /// </summary>
        internal Progressive(Func<bool> step)
        {
            this.step = step;
        }

        public State Continue()
        {
            try
            {
                return step() ? State.e_ToBeContinued : State.e_Finished;
            }
            catch (Exception)
            {
                return State.e_Error;
            }
        }
    }
}

namespace foxit.pdf.objects
{
    /// <summary>
    /// A live PDF dictionary of the document.
    /// </summary>
    public class PDFDictionary
    {
        private readonly PdfDictionary dictionary;

        internal PDFDictionary(PdfDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// The entry under key, or null when there is none.
        /// </summary>
        public PdfObject GetElement(string key)
        {
            return dictionary.Get(new PdfName(key));
        }

        public void SetAtString(string key, string value)
        {
            dictionary.Put(new PdfName(key), new PdfString(value, PdfObject.TEXT_UNICODE));
        }
    }
}

namespace foxit.pdf
{
    /// <summary>
    /// A PDF document read from a file.
    /// </summary>
    public class PDFDoc : IDisposable
    {
        private readonly string path;

        internal PdfReader Reader { get; private set; }

        public enum SaveFlags
        {
            e_SaveFlagNormal = 0,
        }

        public PDFDoc(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Opens the file; throws when it is not a readable PDF.
        /// </summary>
        public void Load(byte[] password)
        {
            Reader = new PdfReader(File.ReadAllBytes(path), password);
        }

        /// <summary>
        /// True when the catalog has /MarkInfo &lt;&lt; /Marked true &gt;&gt;.
        /// </summary>
        public bool IsTaggedPDF()
        {
            PdfDictionary markInfo = Reader.Catalog.GetAsDict(PdfName.Markinfo);
            return markInfo != null && markInfo.GetAsBoolean(PdfName.Marked)?.BooleanValue == true;
        }

        public PDFDictionary GetCatalog()
        {
            return new PDFDictionary(Reader.Catalog);
        }

        /// <summary>
        /// Writes the document, with all changes, to path.
        /// </summary>
        public void SaveAs(string path, int flags)
        {
            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                new PdfStamper(Reader, output).Close();
            }
        }

        public void Dispose()
        {
            Reader?.Close();
        }
    }
}

namespace foxit.addon.accessibility
{
    /// <summary>
    /// Receives what the auto-tagger found on each page.
    /// </summary>
    public abstract class TaggedPDFCallback
    {
        public enum ReportCategory
        {
            e_ReportCategoryRegion,
            e_ReportCategoryArtifact,
            e_ReportCategoryParagraph,
            e_ReportCategoryListItem,
            e_ReportCategoryFigure,
            e_ReportCategoryTable,
            e_ReportCategoryTableRow,
            e_ReportCategoryTableHeader,
            e_ReportCategoryTOCITEM,
        }

        public enum ReportConfidence
        {
            e_ConfidenceHigh,
            e_ConfidenceMediumHigh,
            e_ConfidenceMedium,
            e_ConfidenceMediumLow,
            e_ConfidenceLow,
        }

        public abstract void Release();

        public abstract void Report(ReportCategory category, ReportConfidence confidence, int page_index, RectF rect);
    }

    /// <summary>
    /// Plain auto-tagger: a /StructTreeRoot holding one /Document element, one element per page
    /// with /Pg pointing at the page, and /MarkInfo &lt;&lt; /Marked true &gt;&gt;.
    /// </summary>
    public class TaggedPDF : IDisposable
    {
        private readonly PDFDoc doc;
        private TaggedPDFCallback callback;

        public TaggedPDF(PDFDoc doc)
        {
            this.doc = doc;
        }

        public void SetCallback(TaggedPDFCallback callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Builds the structure tree; each Continue of the answer tags one page.
        /// </summary>
        public Progressive StartTagDocument(object pause)
        {
            PdfReader reader = doc.Reader;
            PdfDictionary root = new PdfDictionary(PdfName.Structtreeroot);
            PdfIndirectReference rootRef = reader.AddPdfObject(root);
            PdfDictionary document = new PdfDictionary(new PdfName("StructElem"));
            document.Put(PdfName.S, PdfName.Document);
            document.Put(PdfName.P, rootRef);
            PdfArray kids = new PdfArray();
            document.Put(PdfName.K, kids);
            PdfIndirectReference documentRef = reader.AddPdfObject(document);
            root.Put(PdfName.K, documentRef);
            reader.Catalog.Put(PdfName.Structtreeroot, rootRef);

            int page = 0;
            return new Progressive(() =>
            {
                page++;
                PdfDictionary element = new PdfDictionary(new PdfName("StructElem"));
                element.Put(PdfName.S, PdfName.Part);
                element.Put(PdfName.P, documentRef);
                element.Put(PdfName.Pg, reader.GetPageOrigRef(page));
                kids.Add(reader.AddPdfObject(element));
                iTextSharp.text.Rectangle box = reader.GetPageSize(page);
                callback?.Report(TaggedPDFCallback.ReportCategory.e_ReportCategoryRegion, TaggedPDFCallback.ReportConfidence.e_ConfidenceHigh, page - 1,
                    new RectF { left = box.Left, top = box.Top, right = box.Right, bottom = box.Bottom });
                if (page < reader.NumberOfPages) return true;
                PdfDictionary markInfo = new PdfDictionary();
                markInfo.Put(PdfName.Marked, PdfBoolean.Pdftrue);
                reader.Catalog.Put(PdfName.Markinfo, markInfo);
                return false;
            });
        }

        public void Dispose()
        {
        }
    }
}
