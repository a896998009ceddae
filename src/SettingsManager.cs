/*
 * Keeps one DocumentSettings object per open Visio document and stores it as XML in the document's
 * solution XML element named BackSync. Load returns the cached object, or on its first call reads
 * one from that element, or makes a default one when the element is absent. Store writes the
 * element and caches the given object.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Visio;

namespace BackSync
{
    /// <summary>
    /// Keeps DocumentSettings in the document's solution XML. Every caller gets the same object for
    /// one open document, so a change made by one is seen by all.
    /// </summary>
    public static class SettingsManager
    {
        private const string SolutionName = "BackSync";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DocumentSettings));
        private static readonly Dictionary<Document, DocumentSettings> Loaded = new Dictionary<Document, DocumentSettings>();

        public static DocumentSettings Load(Document doc)
        {
            lock (Loaded)
            {
                // Once a document's settings are cached, the stored XML is not read again, so Load
                // does not see edits made to the element other than through Store.
                if (Loaded.TryGetValue(doc, out var settings)) return settings;
                settings = new DocumentSettings();
                if (doc.SolutionXMLElementExists[SolutionName])
                {
                    var element = XElement.Parse(doc.SolutionXMLElement[SolutionName]);
                    using (var reader = element.Element(nameof(DocumentSettings)).CreateReader())
                        settings = (DocumentSettings)Serializer.Deserialize(reader);
                }
                return Loaded[doc] = settings;
            }
        }

        public static void Store(Document doc, DocumentSettings settings)
        {
            var writer = new StringWriter();
            Serializer.Serialize(writer, settings);
            // Wraps the serialized settings in a SolutionXML element that carries the Name
            // attribute; Load expects this shape and reads the settings from its DocumentSettings
            // child.
            var element = new XElement("SolutionXML", new XAttribute("Name", SolutionName), XElement.Parse(writer.ToString()));
            doc.SolutionXMLElement[SolutionName] = element.ToString();
            lock (Loaded) Loaded[doc] = settings;
        }
    }
}
