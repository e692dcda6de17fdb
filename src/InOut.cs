/*
 * Writes the settings held in Data to an XML file and reads them back into Data. Saving builds one
 * element per setting, with the font and the scripts as nested groups, and turns each value into
 * text through Element. Loading reads each element back through Value, which falls back to the
 * value Data already holds, so a file lacking some settings leaves those unchanged. Both ends rely
 * on TypeDescriptor converters with the invariant culture, so a value round-trips only when its
 * type's converter reads back the text it writes.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TelePrompter
{
    /// <summary>
    /// Settings kept as XML (settings.xml), one element a setting, each value in its type
    /// converter's invariant text.
    /// </summary>
    static class InOut
    {
        /// <summary>
        /// With no path the file goes to Data.xmlSettingsPath, and any existing file at the target
        /// path is overwritten.
        /// </summary>
        public static void SaveSettingsToXml(string path = null)
        {
            FontInfo fontInfo = Data.fontInfo;

            // Element order carries no meaning on load, since LoadSettingsFromXml looks each
            // setting up by name; only the names must match its lookups.
            XElement settings = new XElement("settings",
                Element("position", Data.position),
                Element("windowSize", Data.windowSize),
                Element("topmost", Data.topmost),
                Element("bgColor", Data.bgColor),
                Element("markerColor", Data.markerColor),
                new XElement("fontInfo",
                    Element("family", fontInfo.FontFamily.Source),
                    Element("size", fontInfo.Size),
                    Element("style", fontInfo.Style),
                    Element("stretch", fontInfo.Stretch),
                    Element("weight", fontInfo.Weight),
                    Element("color", fontInfo.ColorBrush.Color)),
                Element("lineHeight", Data.lineHeight),
                Element("margin", Data.margin),
                Element("speed", Data.speed),
                Element("endless", Data.endless),
                Element("mirror", Data.mirror),
                Element("pauseOnMouseOver", Data.pauseOnMouseOver),
                Element("showPercentage", Data.showPercentage),
                Element("markerLines", Data.markerLines),
                Element("textIndex", Data.textIndex),
                Element("transparency", Data.transparency),
                Element("theme", Data.theme),
                Element("hudAnimation", Data.hudAnimation),
                Element("textAlignment", Data.textAlignment),
                new XElement("textItems", Data.textItems.Select(textInfo => new XElement("textInfo",
                    Element("id", textInfo.id),
                    Element("text", textInfo.text),
                    Element("fromFile", textInfo.fromFile),
                    Element("path", textInfo.path)))),
                Element("licenseCode", Data.licenseCode),
                Element("activationCode", Data.activationCode),
                Element("installDateEncrypted", Data.installDateEncrypted),
                Element("settingsWindowPosition", Data.settingsWindowPosition));

            // Entitized line breaks keep the scripts' \r\n through the reader's normalisation.
            XmlWriterSettings writerSettings = new XmlWriterSettings() { Indent = true, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(path ?? Data.xmlSettingsPath, writerSettings))
            {
                // Disposing the writer at the end of the using block flushes the text to the file.
                settings.Save(writer);
            }
        }

        /// <summary>
        /// Needs a file that exists and parses as XML: a missing or malformed one makes
        /// XDocument.Load throw, and nothing here catches it. A null path reads
        /// Data.xmlSettingsPath, and the root element's name is not checked.
        /// </summary>
        public static void LoadSettingsFromXml(string path)
        {
            XElement settings = XDocument.Load(path ?? Data.xmlSettingsPath).Root;

            // Each current Data value is the fallback, so defaults set before loading survive for
            // every setting the file lacks.
            Data.position = Value(settings, "position", Data.position);
            Data.windowSize = Value(settings, "windowSize", Data.windowSize);
            Data.topmost = Value(settings, "topmost", Data.topmost);
            Data.bgColor = Value(settings, "bgColor", Data.bgColor);
            Data.markerColor = Value(settings, "markerColor", Data.markerColor);

            XElement font = settings.Element("fontInfo");
            // Without a <fontInfo> element, font is null and Value returns every fallback, so the
            // font is rebuilt from the current or default FontInfo. Data.fontInfo is replaced by a
            // new instance even when nothing in it changed.
            FontInfo fontInfo = Data.fontInfo ?? FontInfo.DefaultFontInfo;
            Data.fontInfo = new FontInfo(
                new FontFamily(Value(font, "family", fontInfo.FontFamily.Source)),
                Value(font, "size", fontInfo.Size),
                Value(font, "style", fontInfo.Style),
                Value(font, "stretch", fontInfo.Stretch),
                Value(font, "weight", fontInfo.Weight),
                new SolidColorBrush(Value(font, "color", fontInfo.ColorBrush.Color)));

            Data.lineHeight = Value(settings, "lineHeight", Data.lineHeight);
            Data.margin = Value(settings, "margin", Data.margin);
            Data.speed = Value(settings, "speed", Data.speed);
            Data.endless = Value(settings, "endless", Data.endless);
            Data.mirror = Value(settings, "mirror", Data.mirror);
            Data.pauseOnMouseOver = Value(settings, "pauseOnMouseOver", Data.pauseOnMouseOver);
            Data.showPercentage = Value(settings, "showPercentage", Data.showPercentage);
            Data.markerLines = Value(settings, "markerLines", Data.markerLines);
            Data.textIndex = Value(settings, "textIndex", Data.textIndex);
            Data.transparency = Value(settings, "transparency", Data.transparency);
            Data.theme = Value(settings, "theme", Data.theme);
            Data.hudAnimation = Value(settings, "hudAnimation", Data.hudAnimation);
            Data.textAlignment = Value(settings, "textAlignment", Data.textAlignment);

            XElement textItems = settings.Element("textItems");
            // The list is replaced only when <textItems> exists; an empty <textItems> gives an
            // empty list, and a textInfo lacking a child gets 0, empty text, false or an empty
            // path.
            if (textItems != null)
            {
                Data.textItems = textItems.Elements("textInfo").Select(textInfo => new TextInfo()
                {
                    id = Value(textInfo, "id", 0),
                    text = Value(textInfo, "text", ""),
                    fromFile = Value(textInfo, "fromFile", false),
                    path = Value(textInfo, "path", "")
                }).ToList();
            }

            Data.licenseCode = Value(settings, "licenseCode", Data.licenseCode);
            Data.activationCode = Value(settings, "activationCode", Data.activationCode);
            Data.installDateEncrypted = Value(settings, "installDateEncrypted", Data.installDateEncrypted);
            Data.settingsWindowPosition = Value(settings, "settingsWindowPosition", Data.settingsWindowPosition);
        }

        /// <summary>
        /// XmlSerializer needs T to be public with a parameterless constructor and maps public
        /// fields by name, as TextInfo and ServerReply are laid out. Text that does not match T's
        /// XML makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static T DeserializeFromString<T>(string data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(data))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        private static XElement Element(string name, object value)
        {
            // The converter is chosen by the value's runtime type: a double 50 becomes
            // <size>50</size> and an enum becomes its member name. A null value gives an empty
            // element.
            return new XElement(name, value == null ? null : TypeDescriptor.GetConverter(value).ConvertToInvariantString(value));
        }

        /// <summary>
        /// The value of the named child element, or the given one when it is missing.
        /// </summary>
        private static T Value<T>(XElement parent, string name, T value)
        {
            // parent may be null, as for a missing <fontInfo> group; then the fallback is
            // returned.
            XElement element = parent?.Element(name);
            // The converter comes from T, not from the stored text. A text it cannot read makes
            // the exception propagate, ending the whole load partway with the earlier Data fields
            // already set.
            return element == null ? value : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(element.Value);
        }
    }
}
