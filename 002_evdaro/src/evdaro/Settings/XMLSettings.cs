using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace evdaro.Settings
{
    /// <summary>
    /// Settings object stored as one XML file (XmlSerializer), loaded with defaults when the file is missing.
    /// </summary>
    [Serializable]
    public abstract class XMLSettings : BaseSettings
    {
        [NonSerialized]
        private Type[] extraTypes;
        [NonSerialized]
        private XmlAttributeOverrides overrides;

        /// <summary>
        /// The file this object was loaded from and is saved to. Not part of the file itself.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string SettingsFilename { get; set; }

        /// <summary>
        /// Reads the settings from the file. A missing file gives a new T with its constructor
        /// defaults; nothing is written until Save. A file that cannot be read throws. extraTypes
        /// and overrides go to the XmlSerializer and are kept for Save.
        /// </summary>
        public static T LoadFromFile<T>(string filename, Type[] extraTypes = null, XmlAttributeOverrides overrides = null) where T : XMLSettings, new()
        {
            T settings;
            if (File.Exists(filename))
            {
                using (var stream = File.OpenRead(filename))
                {
                    settings = (T)CreateSerializer(typeof(T), extraTypes, overrides).Deserialize(stream);
                }
            }
            else
            {
                settings = new T();
            }
            settings.SettingsFilename = filename;
            settings.extraTypes = extraTypes;
            settings.overrides = overrides;
            return settings;
        }

        /// <summary>
        /// Writes the settings to SettingsFilename, creating its folder. The XML is written to a
        /// temporary file first and then replaces the old one, so a failed save leaves the old
        /// file intact.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(SettingsFilename))
            {
                throw new InvalidOperationException("SettingsFilename is not set for " + GetType().Name + ".");
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(SettingsFilename));
            Directory.CreateDirectory(folder);

            string temporary = SettingsFilename + ".tmp";
            using (var stream = File.Create(temporary))
            {
                CreateSerializer(GetType(), extraTypes, overrides).Serialize(stream, this);
            }
            if (File.Exists(SettingsFilename))
            {
                File.Replace(temporary, SettingsFilename, null);
            }
            else
            {
                File.Move(temporary, SettingsFilename);
            }
        }

        /// <summary>
        /// Edits the settings in the property grid dialog and saves them when it is closed with OK
        /// and a file is set.
        /// </summary>
        public bool ShowDialog()
        {
            bool ok = ShowDialog(this, GetType().Name);
            if (ok && !string.IsNullOrEmpty(SettingsFilename))
            {
                Save();
            }
            return ok;
        }

        /// <summary>
        /// XmlSerializer(Type) is cached by the framework; the other constructors build a new
        /// assembly each time, so they are only used when extra types or overrides are given.
        /// </summary>
        private static XmlSerializer CreateSerializer(Type type, Type[] extraTypes, XmlAttributeOverrides overrides)
        {
            if (extraTypes == null && overrides == null)
            {
                return new XmlSerializer(type);
            }
            return new XmlSerializer(type, overrides, extraTypes ?? new Type[0], null, null);
        }
    }
}
