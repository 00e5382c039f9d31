/*
 * Keeps one XML settings document in memory for the whole program. The static constructor loads it
 * and ReloadXML replaces it. Reads go through TryGetValue, which finds a Group by name and an Item
 * by key, then turns the value text into T with XMLValue.Parse. Writes go through SetValue, which
 * creates any missing group or item and stores text from XMLValue.ToText.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using XMLSystem.Helpers;

namespace XMLSystem.Settings
{
    /// <summary>
    /// Settings file in the working directory:
    /// &lt;Settings&gt;&lt;Group name="KINECTDATA"&gt;&lt;Item key="MinDepth" value="140" /&gt;...&lt;/Group&gt;&lt;/Settings&gt;.
    /// Keys and groups are attributes because keys hold dots, slashes, brackets and commas.
    /// Changes stay in memory until Save; a missing file starts empty.
    /// </summary>
    public static class XMLSettings
    {
        /// <summary>
        /// Group of the two-argument GetValueWithAdd.
        /// </summary>
        const string MainGroup = "MAIN";
        /// <summary>
        /// ReloadXML overwrites this, so Save writes to whichever file was loaded last.
        /// </summary>
        public static string FileName = "Settings.xml";
        public static XDocument XML { get; private set; }

        /// <summary>
        /// Runs before any member is first used, so the first read already sees the file's
        /// contents.
        /// </summary>
        static XMLSettings()
        {
            ReloadXML(FileName);
        }

        public static void ReloadXML(string file)
        {
            FileName = file;
            XML = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Settings"));
        }

        public static void Save()
        {
            XML.Save(FileName);
        }

        public static bool TryGetValue<T>(string group, string key, out T value)
        {
            XElement item = Item(group, key, false);
            // A found item is converted to T by XMLValue.Parse. A missing one leaves default(T),
            // for example 0 for an int, and the method returns false.
            value = item == null ? default(T) : (T)XMLValue.Parse((string)item.Attribute("value"), typeof(T));
            return item != null;
        }

        public static T GetValue<T>(string group, string key)
        {
            // The found flag is dropped, so a missing key and a stored default look the same to
            // the caller.
            TryGetValue(group, key, out T value);
            return value;
        }

        public static T GetValueWithAdd<T>(string group, string key, T defaultValue)
        {
            if (TryGetValue(group, key, out T value))
                return value;
            // The default goes into the in-memory document only, so it reaches the file at the
            // next Save, and later calls find it.
            SetValue(group, key, defaultValue);
            return defaultValue;
        }

        public static T GetValueWithAdd<T>(string key, T defaultValue)
        {
            return GetValueWithAdd(MainGroup, key, defaultValue);
        }

        public static void SetValue(string group, string key, object value)
        {
            // With add set, Item never returns null, so the value attribute can be set directly;
            // an existing value is overwritten.
            Item(group, key, true).SetAttributeValue("value", XMLValue.ToText(value));
        }

        /// <summary>
        /// With save set the file is written at once.
        /// </summary>
        public static void SetValue(string group, string key, object value, bool unused, bool save)
        {
            SetValue(group, key, value);
            if (save)
                Save();
        }

        static XElement Item(string group, string key, bool add)
        {
            // Names and keys must match exactly; with duplicate groups or keys, only the first is
            // ever read or written.
            XElement g = XML.Root.Elements("Group").FirstOrDefault(e => (string)e.Attribute("name") == group);
            if (g == null && add)
                XML.Root.Add(g = new XElement("Group", new XAttribute("name", group)));
            // Without add, a missing group leaves g null, and the lookup ends with null instead of
            // throwing.
            XElement item = g?.Elements("Item").FirstOrDefault(e => (string)e.Attribute("key") == key);
            if (item == null && add)
                g.Add(item = new XElement("Item", new XAttribute("key", key)));
            return item;
        }
    }
}
