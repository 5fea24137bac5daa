using System;
using System.Linq;
using System.IO;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using ProtoBuf;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;
using TelnoRen.Collect.HardwareVersions;
using System.Runtime.Serialization.Formatters.Binary;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.FileStorage.ForcePlate
{
	/// <summary>
	/// Writes force plate data as protobuf (.pbuf) and reads both protobuf and legacy v1 (.dat)
	/// files.
	/// </summary>
	public class ForcePlateDataSerializer : IDisposable
	{
		public ForcePlateDataSerializer()
		{ 
		}

		public void Dispose()
		{ 
		}

		/// <summary>
		/// FileMode.Create truncates an existing file. Failures are logged and rethrown, unlike
		/// loading, which returns null.
		/// </summary>
		public void SaveDataToDisk(IForcePlateData fpData, string filepath)
		{ 
			try
			{
				using (var profilingTarget = ProfilingHelper.Create("ForcePlateDataSerializer.SaveDataToDisk", true))
				{
					// open up some file streams
					var file = new FileInfo(filepath);
					// The data is still written, but LoadDataFromFile picks the format from the
					// extension, so a file saved under another name cannot be loaded by path.
					if (file.Extension != ".pbuf")
					{
						Log.Model.Warn("ForcePlateDataSerializer.SaveDataToDisk: saving data to a file that does not have .pbuf extension");
					}
					using (var stream = file.Open(FileMode.Create, FileAccess.Write))
					{
						this.SaveDataToStream(fpData, stream);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Model.Warn("ForcePlateDataSerializer.SaveDataToDisk: Serializing of forceplatedata failed: " + ex);
				throw;
			}
		}

		public void SaveDataToStream(IForcePlateData fpData, Stream write)
		{
			// IMPORTANT: always go back to the beginning of the stream
			// we are opening a stream we do not want to dispose, because the memory stream (or other)
			// may be owned by another object and should be disposed by that object
			write.Position = 0;

			var serializationData = this.ConvertToSerializationData(fpData);
			Serializer.Serialize(write, serializationData);
		}

		/// <summary>
		/// Returns null when the file is missing, the extension is unknown or reading fails; errors
		/// are logged, not thrown.
		/// </summary>
		public ForcePlateData LoadDataFromFile(string filepath)
		{ 
			try
			{
				if (File.Exists(filepath))
				{
					using (var profilingTarget = ProfilingHelper.Create("ForcePlateDataSerializer.LoadDataFromFile", true))
					{
						// open up some file streams
						var file = new FileInfo(filepath);
						using (var stream = file.OpenRead())
						{
							switch (file.Extension)
							{ 
								case ".dat":
									// means this is a v1 file
									return this.LoadDataFromStream(stream, true);								
								
								case ".pbuf":
									// this is a new binary file!
									return this.LoadDataFromStream(stream, false);

								default:
									// Caught below, so the caller gets null rather than this
									// exception.
									throw new Exception("ForcePlateData extension is not supported");
							}
						}
					}
				}
				else
				{
					Log.Model.Warn("ForcePlateDataSerializer.LoadDataFromFile: Deserialization of forceplatedata failed. File does not exist");
					return null;
				}
			}
			catch (Exception ex)
			{
				Log.Model.Error("ForcePlateDataSerializer.LoadDataFromFile: Deserialization of file: " + filepath + " failed.\n" + ex);
			}

			return null;
		}

		/// <summary>
		/// legacy selects the v1 BinaryFormatter reader instead of protobuf.
		/// </summary>
		public ForcePlateData LoadDataFromStream(Stream read, bool legacy)
		{
			// IMPORTANT: always go back to the beginning of the stream
			// we are opening a stream we do not want to dispose, because the memory stream (or other)
			// may be owned by another object and should be disposed by that object
			read.Position = 0;

			// check to see if we have the old ForcePlateData file, and if so, convert it to this new type with a new type member
			if (legacy)
			{
				// we are loading legacy files
				var loadedData = Legacy_ForceplateDataDeserializer.LoadData(read);
				return ConvertFromLegacyData(loadedData);
			}
			else
			{
				// we are loading protobuf files
				return ConvertFromSerializationData(Serializer.Deserialize<ForcePlateSerializationData>(read));
			}
		}	

		/// <summary>
		/// Builds one row per index up to fpData.Count, each holding every channel's value.
		/// </summary>
		private ForcePlateSerializationData ConvertToSerializationData(IForcePlateData fpData)
		{ 
			var sData = new ForcePlateSerializationData(); 

			// initialize samples
			sData.Unit = (int)SIUnitTypes.KiloNewton;
			// Rows must exist before the channel loop, which fills them by index.
			for (int i = 0; i < fpData.Count; i++)
			{ 
				sData.Samples.Add(new ForcePlateSerializationDataSample());
			}

			// loop over channels
			foreach (var channel in fpData.Channels)
			{ 
				var vector = fpData.GetData(channel);
				
				// loop over elements of the datavector
				for (int sampleID = 0; sampleID < fpData.Count; sampleID++)
				{
					double value = 0.0;
					TimeSpan time = TimeSpan.Zero;
					// Channels shorter than Count are padded with 0.0 at zero time. E.g. Count 100
					// and a channel of 80 samples: rows 80 to 99 get 0.0.
					if (vector.Count > sampleID)
					{ 
						var sample = vector.Get(sampleID);
						value = sample.Value;
						time = vector.Get(sampleID).Time;
					}
					
					// add to sample
					sData.Samples[sampleID].ChannelValues.Add(channel, value);

					// give sample its timestamp
					if (time != TimeSpan.Zero)
					{
						// A zero time never overwrites a time set by an earlier channel, so padded
						// rows keep their timestamp.
						sData.Samples[sampleID].Time = time;
					}
				}
			}

			sData.Count = fpData.Count;
			sData.ForcePlateType = (int)fpData.ForcePlateType;
			sData.PersonWeight = fpData.PersonWeight;

			return sData;
		}

		/// <summary>
		/// Channels are taken from the first sample only; channels missing there are dropped.
		/// </summary>
		private static ForcePlateData ConvertFromSerializationData(ForcePlateSerializationData sData)
		{ 
			var data = new ForcePlateData();

			if (sData.Samples.Count > 0)
			{
				// use one sample as the channel tamplate and time template
				var template = sData.Samples.First();

				// loop over channels in order
				foreach (var kvp in template.ChannelValues)
				{
					var channel = kvp.Key; 

					// create intermediate data vector
					var vector = new DataVector();
					
					// loop over samples in order, looking for the channel value
					foreach (var sample in sData.Samples)
					{
						// A sample without this channel is skipped, so that vector comes out
						// shorter than the others.
						if (sample.ChannelValues.ContainsKey(channel))
						{
							double val;
							if (sample.ChannelValues.TryGetValue(channel, out val))
							{
								// Every value gets the single file-wide unit.
								vector.Add(new DataInfo((SIUnitTypes)sData.Unit, val, sample.Time));
							}
						}
					}

					// send this vector to this channel in the forceplate data object
					data.AddData(channel, vector);
				}
			}
			else
			{
				// Type and weight below are still restored when there are no samples.
				Log.Model.Warn("ForcePltedataSerializer.ConvertFromSerializationData: forceplate data has no samples");
			}


			data.ForcePlateType = (ForcePlateDeviceType)sData.ForcePlateType;
			data.PersonWeight = sData.PersonWeight;

			return data;
		}

        /// <summary>
        /// Unlike protobuf files, each legacy element keeps its own unit.
        /// </summary>
        private static ForcePlateData ConvertFromLegacyData(LegacyV1_ForcePlateData loadData)
        {
            var data = new ForcePlateData();

            foreach (var channelAndData in loadData.ChannelData)
            {
                var dv = new DataVector();
                foreach (var info in channelAndData.Value.Elements)
                {
                    // make a new DataInfo object
                    var di = new DataInfo(info.Unit, info.Value, info.Time);
                    dv.Add(di);
                }

                data.AddData(channelAndData.Key, dv);
            }

            data.ForcePlateType = loadData.ForcePlateType;
            data.PersonWeight = loadData.PersonWeight;

            return data;
        }
    }
}
