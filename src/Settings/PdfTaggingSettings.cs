/*
 * Holds the choice of tagging engine and round-trips it through XML as the enum's integer value,
 * next to whatever the base profile writes and reads.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.ComponentModel;
using System.Xml;

namespace CEActPdfTagging.Settings
{
    [Serializable]
    public class PdfTaggingSettings : SettingsProfile
    {
        public PdfTaggingSettings()
        {

        }

        public PdfTaggingTypes PdfTaggingType { get; set; }


        public override XmlElement SaveToXml(XmlDocument xml)
        {
            // First give the base the chance to write its XML data.
            XmlElement xmlElement = xml.CreateElement(GetType().FullName);
            xmlElement = base.SaveBaseToXml(xml, xmlElement);

            XmlElement xmlPdfTaggingType = xml.CreateElement("PdfTaggingType");
            // Stored as a number, so FoxitPdf is written as "0".
            xmlPdfTaggingType.InnerText = ((int)PdfTaggingType).ToString();
            xmlElement.AppendChild(xmlPdfTaggingType);


            return xmlElement;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            // First give the base the chance to read its XML data.
            this.LoadBaseToXml(xnMain);
            // The integer is cast without a range check. A number not in the enum loads as an
            // undefined value that TagPdf later rejects with its unhandled-type exception.
            PdfTaggingType = (PdfTaggingTypes)CECommon.SettingsLoader.LoadInteger(xnMain, "PdfTaggingType", optional);

            return this;
        }
    }

    public enum PdfTaggingTypes
    {
        [Description("Standard")]
        FoxitPdf,
    }
}
