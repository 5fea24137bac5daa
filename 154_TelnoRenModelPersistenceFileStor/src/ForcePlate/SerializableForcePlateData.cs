/*
 * A serializable struct bundles force plate channel data, the person's weight, a numeric plate
 * type and an ID, and can write itself to a file with BinaryFormatter. SaveDataToDisk reports the
 * outcome as a bool instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.FileStorage.ForcePlate
{
    [Serializable]
    public struct SerializableForcePlateData
    {
        public int ID { get; set; }
        public List<SerializableForcePlateChannelData> ChannelData { get; set; }
        public double PersonWeight { get; set; }
        public int ForcePlateType { get; set; }
        public bool SaveDataToDisk(string filepath)
        {

            // An empty or null path returns false without touching the disk.
            if (string.IsNullOrEmpty(filepath))
            {
                return false;
            }
            Stream stream = null;
            try
            {
                using (ProfilingHelper.Create(null, "Serialize FP data"))
                {
                    FileInfo file = new FileInfo(filepath);
                    stream = file.OpenWrite();
                    BinaryFormatter b = new BinaryFormatter();
                    // Because this is a struct, the value passed here is a boxed copy of the
                    // current fields.
                    b.Serialize(stream, this);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from opening the file, is logged at debug level and
                // becomes false.
                Log.Debug("Serializing of forceplatedata failed: " + e);
                return false;
            }
            finally
            {
                // The stream stays null if OpenWrite threw, so it is only closed when it was
                // actually opened.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
    }
}
