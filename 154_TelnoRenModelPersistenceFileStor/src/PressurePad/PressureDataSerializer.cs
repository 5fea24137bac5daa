/*
 * Saves pressure pad recordings as protocol buffer files and loads them back, and also reads older
 * legacy files. Saving flattens each sample grid into a row-major array and stores grid size, cell
 * spacing and filter settings once. Loading reshapes those arrays into grids and rebuilds a
 * PressureData. The file-level methods pick the format from the extension and log failures instead
 * of throwing.
 */
using System;
using System.Linq;
using TelnoRen.Model.Common;
using System.IO;
using TelnoRen.Collect.Interfaces;
using ProtoBuf;
using TelnoRen.Utilities;
using TelnoRen.Common.Units;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad
{
    public class PressureDataSerializer : IDisposable
    {
        #region Public interface

        public void Dispose()
        {
        }

        /// <summary>
        /// Saves pressure plate data to disk
        /// </summary>
        /// <param name="fpData">Data that you want persisted to disk</param>
        /// <param name="filepath">Full file path</param>
        public void SaveDataToDisk(IPressureData fpData, String filepath)
        {
            try
            {
                using (ProfilingHelper.Create("PressureDataSerializer.SaveDataToDisk"))
                {
                    var fi = new FileInfo(filepath);
                    // A wrong extension only logs a warning, and the file is still written. The
                    // comparison is case-sensitive, and loading accepts only .pbuf or .dat.
                    if (fi.Extension != ".pbuf")
                    {
                        Log.Model.Warn("PressureDataSerializer.SaveDataToDisk: saving data to a file that does not have .pbuf extension");
                    }
                    // FileMode.Create overwrites any existing file at this path.
                    using (var fs = fi.Open(FileMode.Create))
                    {
                        SaveDataToStream(fpData, fs);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so callers see neither an exception nor a
                // return value for a failed save.
                Log.Model.Warn("PressureDataSerializer.SaveDataToDisk: Serializing of pressure pad data failed: " + e);
            }
        }

        public void SaveDataToStream(IPressureData fpData, Stream write)
        {
            // Writing starts at position 0, so the stream must be seekable.
            write.Position = 0;

            var dataToSave = ConvertToSerializationData(fpData);

            Serializer.Serialize(write, dataToSave);
        }

        private PressureDataSerializationData ConvertToSerializationData(IPressureData fpData)
        {
            var serializationData = new PressureDataSerializationData();

            foreach (var sample in fpData.Samples)
            {
                // Flattens row-major: cell [x, y] goes to x * columns + y, so in a 2 by 3 grid
                // cell [1, 2] lands at index 5.
                var load = new double[sample.Data.GetLength(0)*sample.Data.GetLength(1)];

                var rows = sample.Data.GetLength(0);
                var columns = sample.Data.GetLength(1);

                for (int x = 0; x < rows; ++x)
                {
                    for (int y = 0; y < columns; ++y)
                    {
                        load[x * columns + y] = sample.Data[x , y];
                    }
                }

                serializationData.Samples.Add(new PressureDataSerializationDataSample()
                                                  {
                                                      Data = load,
                                                      TimeStamp = sample.TimeStamp
                                                  });
            }

            // Grid size and cell spacing are taken from the first sample only. With no samples,
            // Rows, Columns and the spacing all stay 0.
            if (fpData.Samples.Count > 0)
            {
                serializationData.Rows = fpData.Samples[0].Rows;
                serializationData.Columns = fpData.Samples[0].Columns;
                serializationData.CellSpacingMetersY = fpData.Samples[0].CellSpacing.Y.Meters;
                serializationData.CellSpacingMetersX = fpData.Samples[0].CellSpacing.X.Meters;
                serializationData.CellSpacingMetersY = fpData.Samples[0].CellSpacing.Y.Meters;
            }

            // The enum is stored as its int value, so renumbering PressureDataFilterType would
            // change how existing files load.
            serializationData.FilterType = (int)fpData.FilterType;
            serializationData.FilterParameters = fpData.FilterParameters;

            return serializationData;
        }

        /// <summary>
        /// Load data from a file
        /// </summary>
        /// <param name="filepath">Path of a file</param>
        /// <returns>Stored PressureData object</returns>
        public PressureData LoadDataFromFile(String filepath)
        {
            // Returns null both when the file is missing and when reading fails, and each case
            // logs a different message.
            if (File.Exists(filepath))
            {
                try
                {
                    using (ProfilingHelper.Create("PressureDataSerializer.LoadDataFromFile"))
                    {
                        var fi = new FileInfo(filepath);
                        using (var fs = fi.OpenRead())
                        {
                          // The extension picks the format: .dat goes through the legacy reader
                          // and .pbuf through protocol buffers. Any other extension throws into
                          // the catch below and yields null.
                          switch(fi.Extension)
                          {
                              case ".dat":
                                  return LoadDataFromStream(fs, true);
                              case ".pbuf":
                                  return LoadDataFromStream(fs, false);
                              default:
                                  throw new Exception("PressureData file extension is not supported (" + fi.Extension + ")");
                          }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("PressureDataSerializer.LoadDataFromFile: Deserialization of file: " + filepath + " failed.\n" + ex);
                    return null;
                }
            }
            Log.Model.Warn("PressureDataSerializer.LoadDataFromFile: Deserialization of PressureData failed. File does not exist");
            return null;
        }

        public PressureData LoadDataFromStream(Stream read, bool legacy)
        {
            // Reading restarts at position 0, so the stream must be seekable.
            read.Position = 0;

            if (legacy)
            {
                return ConvertFromLegacyData(Legacy_PressureDataDeserializer.LoadData(read));
            }

            return ConvertFromSerializationData(Serializer.Deserialize<PressureDataSerializationData>(read));
        }

        private static PressureData ConvertFromSerializationData(PressureDataSerializationData loadData)
        {
            var pressureData = new PressureData();

            foreach (var serializedSample in loadData.Samples)
            {
                // Each sample is reshaped with the file-wide Rows and Columns, reversing the
                // row-major flattening done on save. A sample whose array is shorter than Rows *
                // Columns throws.
                var sampleData = new int[loadData.Rows, loadData.Columns];

                var rows = loadData.Rows;
                var columns = loadData.Columns;

                for (int x = 0; x < rows; ++x)
                {
                    for (int y = 0; y < columns; ++y)
                    {
                        // The cast from double to int truncates any fraction toward zero.
                        sampleData[x, y] = (int)serializedSample.Data[x * columns + y];
                    }
                }

                // All samples get the single cell spacing stored in the file.
                var cellSpacing = SIDistance2D.FromMeters(loadData.CellSpacingMetersX, loadData.CellSpacingMetersY);

                pressureData.AddData(new PressureSample(sampleData, cellSpacing, serializedSample.TimeStamp));
            }

            pressureData.FilterType = (PressureDataFilterType) loadData.FilterType;
            pressureData.FilterParameters = loadData.FilterParameters;
                
            return pressureData;
        }

        private static PressureData ConvertFromLegacyData(LegacyV1_PressureData loadData)
        {
            var pressureData = new PressureData();

            // Legacy samples carry their own grid and cell spacing, so these are passed on sample
            // by sample rather than as a file-wide value.
            foreach (var oldSample in loadData.Samples)
            {
                var cellSpacing = SIDistance2D.FromMeters(oldSample.CellSpacingMetersX, oldSample.CellSpacingMetersY);
                var pSample = new PressureSample(oldSample.Data, cellSpacing, oldSample.TimeStamp);
                pressureData.AddData(pSample);
            }

            pressureData.FilterType = (PressureDataFilterType) loadData.FilterType;
            pressureData.FilterParameters = loadData.FilterParameters;
            return pressureData;
        }

        #endregion

    }
}
