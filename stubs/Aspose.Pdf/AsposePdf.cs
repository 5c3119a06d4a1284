// Stand-in for Aspose.PDF (Aspose.Pdf), which no registry here serves: only what AsposeTagger
// calls. Reading and writing PDFs is handed on to iTextSharp.LGPLv2.Core; the PDF/UA conversion is
// not a validator: it checks the few rules it can see, logs those that fail and declares PDF/UA-1.
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Aspose.Pdf
{
    public enum PdfFormat
    {
        PDF_UA_1,
    }

    /// <summary>
    /// What to convert to, and where the conversion writes its log.
    /// </summary>
    public class PdfFormatConversionOptions
    {
        public PdfFormatConversionOptions(string logFileName, PdfFormat format)
        {
            LogFileName = logFileName;
        }

        public string LogFileName { get; }
    }

    /// <summary>
    /// The document information dictionary's entries written on Save.
    /// </summary>
    public class DocumentInfo
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// XMP properties set by "prefix:name"; each prefix needs a registered namespace.
    /// </summary>
    public class Metadata
    {
        private const string RdfNs = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private readonly Dictionary<string, string> namespaces = new Dictionary<string, string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal Metadata()
        {
        }

        public string this[string key]
        {
            set
            {
                if (!namespaces.ContainsKey(key.Split(':')[0])) throw new ArgumentException($"No namespace is registered for {key}.");
                values[key] = value;
            }
        }

        public void RegisterNamespaceUri(string prefix, string uri)
        {
            namespaces[prefix] = uri;
        }

        /// <summary>
        /// The XMP packet with the set properties written beside what it already holds, or null
        /// when nothing was set.
        /// </summary>
        internal byte[] Apply(byte[] existing)
        {
            if (values.Count == 0) return null;
            XmlDocument xmp = existing == null
                ? Parse(System.Text.Encoding.UTF8.GetBytes($"<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"{RdfNs}\"><rdf:Description rdf:about=\"\"/></rdf:RDF></x:xmpmeta>"))
                : Parse(existing);
            XmlNode description = xmp.GetElementsByTagName("Description", RdfNs)[0];
            foreach (KeyValuePair<string, string> value in values)
            {
                string[] name = value.Key.Split(':');
                string uri = namespaces[name[0]];
                foreach (XmlNode old in xmp.SelectNodes($"//*[local-name()='{name[1]}' and namespace-uri()='{uri}']").Cast<XmlNode>().ToList())
                {
                    old.ParentNode.RemoveChild(old);
                }
                description.AppendChild(xmp.CreateElement(name[0], name[1], uri)).InnerText = value.Value;
            }
            using (MemoryStream output = new MemoryStream())
            {
                xmp.Save(output);
                return output.ToArray();
            }
        }

        internal static XmlDocument Parse(byte[] xmp)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(new MemoryStream(xmp));
            return xml;
        }
    }

    /// <summary>
    /// A PDF document read from a file.
    /// </summary>
    public class Document : IDisposable
    {
        private const string PdfUaNs = "http://www.aiim.org/pdfua/ns/id/";
        private readonly PdfReader reader;

        public Document(string path)
        {
            reader = new PdfReader(File.ReadAllBytes(path));
        }

        public DocumentInfo Info { get; } = new DocumentInfo();

        public Metadata Metadata { get; } = new Metadata();

        /// <summary>
        /// True when the XMP metadata declares PDF/UA part 1.
        /// </summary>
        public bool IsPdfUaCompliant
        {
            get
            {
                if (reader.Metadata == null) return false;
                string part = $"local-name()='part' and namespace-uri()='{PdfUaNs}'";
                return Metadata.Parse(reader.Metadata).SelectSingleNode($"//*[{part}] | //@*[{part}]")?.InnerText.Trim() == "1";
            }
        }

        /// <summary>
        /// Logs the PDF/UA rules that fail (tagged, structure tree, language), shows the title in
        /// the viewer and declares PDF/UA part 1.
        /// </summary>
        public void Convert(PdfFormatConversionOptions options)
        {
            PdfDictionary catalog = reader.Catalog;
            List<string> failures = new List<string>();
            if (catalog.GetAsDict(PdfName.Markinfo)?.GetAsBoolean(PdfName.Marked)?.BooleanValue != true)
            {
                failures.Add("The document is not marked as tagged (/MarkInfo /Marked true).");
            }
            if (catalog.Get(PdfName.Structtreeroot) == null)
            {
                failures.Add("The document has no structure tree (/StructTreeRoot).");
            }
            if (catalog.Get(PdfName.Lang) == null)
            {
                failures.Add("The document has no language (/Lang).");
            }
            File.WriteAllLines(options.LogFileName, failures);

            PdfDictionary viewerPreferences = catalog.GetAsDict(PdfName.Viewerpreferences) ?? new PdfDictionary();
            viewerPreferences.Put(PdfName.Displaydoctitle, PdfBoolean.Pdftrue);
            catalog.Put(PdfName.Viewerpreferences, viewerPreferences);

            Metadata.RegisterNamespaceUri("pdfuaid", PdfUaNs);
            Metadata["pdfuaid:part"] = "1";
        }

        /// <summary>
        /// Writes the document, with its title and metadata, to path.
        /// </summary>
        public void Save(string path)
        {
            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                if (Info.Title != null)
                {
                    stamper.MoreInfo = new System.util.NullValueDictionary<string, string> { ["Title"] = Info.Title };
                }
                byte[] xmp = Metadata.Apply(reader.Metadata);
                if (xmp != null) stamper.XmpMetadata = xmp;
                stamper.Close();
            }
        }

        public void Dispose()
        {
            reader.Close();
        }
    }
}
