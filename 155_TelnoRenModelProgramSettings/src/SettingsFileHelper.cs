/*
 * Loads and saves settings types as XML at the path formed from SettingsRootDir and
 * SettingsFileName. When reading, a missing file or a failed deserialization falls back to a
 * freshly constructed T, and the failure is logged as a warning. When saving, serialization errors
 * are logged rather than thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.ProgramSettings
{
    public static class SettingsFileHelper
    {
        public static T ReadFromFile<T>() where T : class, ISettingsFile, new()
        {
            // This instance is created only to learn where the file lives, since the path comes
            // from instance properties; it is never returned.
            var defaults = new T();
            var fileLocation = Path.Combine(defaults.SettingsRootDir, defaults.SettingsFileName);
            if (File.Exists(fileLocation))
            {
                var serializer = new XmlSerializer(typeof(T));
                try
                {
                    using (Stream reader = new FileStream(fileLocation, FileMode.Open))
                    using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        return serializer.Deserialize(xmlReader) as T;   // deserialing the XML file into the object.
                    }
                }
                catch(Exception exception)
                {
                    Log.Model.Warn("SettingsFileHelper.ReadFromFile failed to deserialize, using default settings: " + exception);
                    
                    // if the deserialization fails, use the default object.
                    return new T();
                }
            }
            else
            {
                // no file exists, so use the default object
                return new T();
            }
        }

        public static void SaveToFile<T>(ISettingsFile toSave) 
            where T : class, new()
        {
            var fileLocation = Path.Combine(toSave.SettingsRootDir, toSave.SettingsFileName);

            var serializer = new XmlSerializer(typeof(T));
            // FileMode.Create creates the file, or truncates an existing one, before serialization
            // starts.
            using (Stream writer = new FileStream(fileLocation, FileMode.Create))
            {
                try
                {
                    serializer.Serialize(writer, toSave);    // loads it into the XML file.
                }
                catch(Exception exception)
                {
                    Log.Model.Error("SettingsFileHelper.SavToFile failed to serialize: " + exception);
                }
            }
        }
    }
}
