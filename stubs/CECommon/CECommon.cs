// Stand-in for the host workflow program's common library (CECommon), which is served nowhere:
// only the interfaces, settings base, loader, progress message and document types that src/ and
// example/ use.
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A workflow step that the host runs over a document process.
    /// </summary>
    public interface IActivity : IDisposable
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop);
    }

    /// <summary>
    /// The documents that the host hands to an activity.
    /// </summary>
    public interface IDocumentProcess
    {
        IList<WorkflowDocument> CurrentExportDocuments { get; }
    }

    /// <summary>
    /// Fills document fields for the host; no member is used here.
    /// </summary>
    public interface IFieldPopulator
    {
    }

    /// <summary>
    /// A settings object that the host saves to and loads from XML.
    /// </summary>
    public interface ISettingsObject
    {
        XmlElement SaveToXml(XmlDocument xml);

        ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
    }
}

namespace CECommon.Settings
{
    /// <summary>
    /// Base of every settings profile; its own field is the profile's Name.
    /// </summary>
    [Serializable]
    public abstract class SettingsProfile : ISettingsObject
    {
        public string Name { get; set; }

        public abstract XmlElement SaveToXml(XmlDocument xml);

        public abstract ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);

        /// <summary>
        /// Writes the base fields into the given element and returns it.
        /// </summary>
        protected XmlElement SaveBaseToXml(XmlDocument xml, XmlElement xmlElement)
        {
            XmlElement xmlName = xml.CreateElement("Name");
            xmlName.InnerText = Name ?? "";
            xmlElement.AppendChild(xmlName);
            return xmlElement;
        }

        /// <summary>
        /// Reads the base fields back; a missing Name stays null.
        /// </summary>
        protected void LoadBaseToXml(XmlNode xnMain)
        {
            Name = xnMain.SelectSingleNode("Name")?.InnerText;
        }
    }
}

namespace CECommon
{
    /// <summary>
    /// Reads typed values from the child elements of a settings node.
    /// </summary>
    public static class SettingsLoader
    {
        /// <summary>
        /// The integer in the named child element; a missing element gives 0 when optional and
        /// throws when not.
        /// </summary>
        public static int LoadInteger(XmlNode xnMain, string name, bool optional)
        {
            XmlNode node = xnMain.SelectSingleNode(name);
            if (node == null)
            {
                if (optional) return 0;
                throw new Exception($"Setting {name} is missing.");
            }
            return int.Parse(node.InnerText);
        }
    }
}

namespace CECommon.Logging
{
    public enum ProgressTypes
    {
        Error,
    }

    /// <summary>
    /// A progress report that an activity sends to the host.
    /// </summary>
    public class ProgressMessage
    {
        public ProgressMessage(string message, int processId, ProgressTypes type)
        {
            Message = message;
            ProcessId = processId;
            Type = type;
        }

        public string Message { get; }

        public int ProcessId { get; }

        public ProgressTypes Type { get; }
    }
}

namespace CECommon.Structures
{
    /// <summary>
    /// One file that belongs to a workflow document.
    /// </summary>
    public class WorkflowMedia
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// A document in the workflow: its media files and the name the user gave it.
    /// </summary>
    public class WorkflowDocument
    {
        public List<WorkflowMedia> Media { get; } = new List<WorkflowMedia>();

        public string UserFileName { get; set; }
    }
}
