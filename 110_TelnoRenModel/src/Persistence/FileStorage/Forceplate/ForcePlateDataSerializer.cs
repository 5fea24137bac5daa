/*
 * Converts force plate recordings (ForceData) to and from files and streams. Every write goes
 * through protobuf-net. Reads accept either that protobuf form or the older .dat form, which a
 * legacy deserializer handles. On save, each frame's channel positions become integer keys through
 * the per-version static maps. On load, the inverse maps turn those keys back into channel ids,
 * chosen by the data version stored in the payload. The class holds no instance state, so its
 * methods need no particular call order.
 */
using System.Collections.Frozen;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Profiling;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;
using MotionCatalyst.Logging;
using ProtoBuf;
using TelnoRen.Utilities.Sampling.Muxing;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;
using UnitsNet.NumberExtensions.NumberToForce;
using UnitsNet.NumberExtensions.NumberToTorque;

namespace TelnoRen.Model.Persistence.FileStorage.Forceplate;

public sealed class ForcePlateDataSerializer : IDisposable
{
    /// <summary>
    /// Written into the unit slot of every serialized payload built from version 2 data; the
    /// older-data path passes the same literal 4 in that slot.
    /// </summary>
    private const Int32 KilogramUnitEnumValue = 4;

    /// <summary>
    /// Fixes the integer key each version 0/1 channel gets in the file, so changing a value breaks
    /// reading of files already written. The channels written on save read the frame position equal
    /// to their key, for example FrontX reads frame[6] and is stored under key 6.
    /// </summary>
    private static readonly FrozenDictionary<ForcePlateDataChannels.V1, Int32> ChannelV1ToSerializedChannelIndex =
    new Dictionary<ForcePlateDataChannels.V1, Int32>
    {
        { ForcePlateDataChannels.V1.FrontLeftY, 0 },
        { ForcePlateDataChannels.V1.FrontRightY, 1 },
        { ForcePlateDataChannels.V1.BackLeftZ, 2 },
        { ForcePlateDataChannels.V1.BackRightZ, 3 },
        { ForcePlateDataChannels.V1.FrontLeftZ, 4 },
        { ForcePlateDataChannels.V1.FrontRightZ, 5 },
        { ForcePlateDataChannels.V1.FrontX, 6 },
        { ForcePlateDataChannels.V1.BackX, 7 },
        { ForcePlateDataChannels.V1.MiddleY, 8 },
        { ForcePlateDataChannels.V1.BackLeftY, 9 }
    }.ToFrozenDictionary();

    /// <summary>
    /// Reverse of the map above, used on load; ToDictionary throws on duplicate keys, so two
    /// channels sharing an index would make type initialization fail.
    /// </summary>
    private static readonly FrozenDictionary<Int32, ForcePlateDataChannels.V1> ChannelV1ToSerializedChannelIndexInverse =
    ChannelV1ToSerializedChannelIndex.ToDictionary( v => v.Value, v => v.Key ).ToFrozenDictionary();

    /// <summary>
    /// Keys 0 to 5 match the frame positions read in GetSerializationFramesV2, for example Fz reads
    /// f[2] and is stored under key 2.
    /// </summary>
    private static readonly FrozenDictionary<ForcePlateDataChannels.V2, Int32> ChannelV2ToSerializedChannelIndex =
    new Dictionary<ForcePlateDataChannels.V2, Int32>
    {
        { ForcePlateDataChannels.V2.Fx, 0 },
        { ForcePlateDataChannels.V2.Fy, 1 },
        { ForcePlateDataChannels.V2.Fz, 2 },
        { ForcePlateDataChannels.V2.Mx, 3 },
        { ForcePlateDataChannels.V2.My, 4 },
        { ForcePlateDataChannels.V2.Mz, 5 }
    }.ToFrozenDictionary();

    /// <summary>
    /// Reverse map used on load to turn a version 2 key back into its channel id.
    /// </summary>
    private static readonly FrozenDictionary<Int32, ForcePlateDataChannels.V2> ChannelV2ToSerializedChannelIndexInverse =
        ChannelV2ToSerializedChannelIndex.ToDictionary( v => v.Value, v => v.Key ).ToFrozenDictionary();

    public enum DataSerializationFormat
    {
        /// <summary>
        /// Read-only format, handled by the legacy deserializer; nothing in this class writes it.
        /// </summary>
        V1_BinaryFormatter,
        /// <summary>
        /// Used for every write and for reading .pbuf files.
        /// </summary>
        V2_Protobuf
    }

    /// <summary>
    /// Runs once before first use of the type, so the protobuf serializer is prepared before any
    /// save or load.
    /// </summary>
    static ForcePlateDataSerializer()
    {
        // Pre-compile serializer for V2 data type
        Serializer.PrepareSerializer<ForcePlateSerializationData>();
    }

    /// <inheritdoc />
    public void Dispose()
    {
    }

    /// <summary>
    /// Save to disk.
    /// </summary>
    public void SaveDataToDisk( ForceData fpData, String filepath, Int32 ? overrideSerializationVersion = null )
    {
        // Any failure is logged and rethrown with its original stack by the bare throw.
        try
        {
            using var span = DotNetProfiler.Span("ForcePlateDataSerializer.SaveDataToDisk");

            // GetParent returns null when the path has no parent, such as a root path.
            var parent = Directory.GetParent(filepath);

            if (parent == null)
            {
                throw new InvalidOperationException("Directory does not exist").AddData(filepath, nameof(filepath));
            }

            // Creates any missing directories in the chain and does nothing if they already exist.
            parent.Create();
            
            // File.Create overwrites an existing file; the stream is closed once serialization
            // returns.
            using ( var fs = File.Create(filepath) )
            {
                SaveDataToStream( fpData, fs, overrideSerializationVersion );
            }
        }
        catch ( Exception ex )
        {
            Log.Model.Error(ex, "Serializing of ForceData failed");
            throw;
        }
    }

    /// <summary>
    /// Always writes protobuf, whatever the data version. The stream is neither rewound nor closed
    /// here, so the caller owns it.
    /// </summary>
    public void SaveDataToStream( ForceData fpData, Stream write, Int32 ? overrideSerializationVersion = null )
    {
        var sData = ConvertToSerializationData(fpData);

        if ( overrideSerializationVersion.HasValue )
        {
            // Replaces the version only after conversion, so the payload content is unchanged and
            // only the stored number differs.
            sData.SerializationVersion = overrideSerializationVersion.Value;
        }

        Serializer.Serialize( write, sData );
    }

    public ForceData LoadFromDatFile(String datFilePath)
    {
        ArgumentNullException.ThrowIfNull(datFilePath, nameof(datFilePath));

        // The comparison is exact and case-sensitive, so a ".DAT" file is rejected.
        if (Path.GetExtension(datFilePath) != ".dat")
        {
            throw new ArgumentException("Expected file with .dat extension.").AddData(datFilePath, nameof(datFilePath));
        }

        using var fs = File.OpenRead(datFilePath);
        
        // The version output is discarded; on the legacy path it is always 0.
        return LoadDataFromStream(fs, DataSerializationFormat.V1_BinaryFormatter, out var version);
    }

    public ForceData LoadDataFromFile( String filepath, out Int32 serializationVersion )
    {
        ArgumentNullException.ThrowIfNull(filepath, nameof(filepath));
        
        if (!File.Exists(filepath))
        {
            throw new FileNotFoundException("File does not exist", filepath);
        }

        using var span = DotNetProfiler.Span( "ForcePlateDataSerializer.LoadDataFromFile" );

        var fileInfo = new FileInfo(filepath);

        using var fs = fileInfo.OpenRead();

        // Extension includes the leading dot and is matched case-sensitively; the stream stays
        // open until the chosen load returns.
        return fileInfo.Extension switch
               {
                   ".dat" => LoadDataFromStream(fs, DataSerializationFormat.V1_BinaryFormatter, out serializationVersion),
                   ".pbuf" => LoadDataFromStream(fs, DataSerializationFormat.V2_Protobuf, out serializationVersion),
                   _ => throw  new NotImplementedException($"File extension: {fileInfo.Extension}")
               };
    }

    public ForceData LoadDataFromStream( Stream read, DataSerializationFormat format, out Int32 serializationVersion )
    {
        if ( format == DataSerializationFormat.V1_BinaryFormatter )
        {
            // Legacy files carry no serialization version, so 0 is reported.
            serializationVersion = 0;

            var v1Data = Legacy_ForceplateDataDeserializer.LoadData( read );

            return ConvertFromLegacyData(v1Data);
        }

        if ( format == DataSerializationFormat.V2_Protobuf )
        {
            var sData = Serializer.Deserialize<ForcePlateSerializationData>( read );

            // Reports whatever version the payload holds, including one set through
            // overrideSerializationVersion at save time.
            serializationVersion = sData.SerializationVersion;

            return ConvertFromSerializationData( sData );
        }

        throw new NotImplementedException($"DataSerializationFormat: {format}");
    }

    private ForcePlateSerializationData ConvertToSerializationData(ForceData fpData)
    {
        switch (fpData.Version)
        {
            // Version 0 and version 1 data share one layout, so both take the same path and keep
            // their own version number in the payload.
            case ForcePlateDataVersion.V0:
            case ForcePlateDataVersion.V1:
                return ConvertToSerializationDataFromV1OrOlder(fpData.GetFrames(), fpData.Version, fpData.ForcePlateType, fpData.RotationCcw);
            case ForcePlateDataVersion.V2:
                // Frames are turned into typed force and torque values first and materialized,
                // since the count is needed below.
                var sFramesV2 = GetSerializationFramesV2( fpData.GetFrames() ).ToList();
                return ConvertToSerializationDataFromV2( sFramesV2, fpData.ForcePlateType, fpData.RotationCcw );
            default:
                throw new NotImplementedException($"Force plate data version: {fpData.Version}");
        }
    }

    private IEnumerable< SerializationForceDataFrameV2 > GetSerializationFramesV2( IEnumerable< RawForceSample > frames )
    {
        // Lazy projection: positions 0 to 2 are read as newtons and 3 to 5 as newton-meters, and
        // the sample time is carried unchanged.
        return frames.Select( f =>
                                  new SerializationForceDataFrameV2(
                                        Force.FromNewtons( f[ 0 ] ),
                                        Force.FromNewtons( f[ 1 ] ),
                                        Force.FromNewtons( f[ 2 ] ),
                                        Torque.FromNewtonMeters( f[ 3 ] ),
                                        Torque.FromNewtonMeters( f[ 4 ] ),
                                        Torque.FromNewtonMeters( f[ 5 ] ),
                                        f.Time ) );
    }

    private ForcePlateSerializationData ConvertToSerializationDataFromV2( List< SerializationForceDataFrameV2 > frames, ForcePlateDeviceType forcePlateDeviceType, Angle rotationCcw )
    {
        // Lookup indices at serialization time (rare, consistent for all frames)
        var indexFx = ChannelV2ToSerializedChannelIndex[ ForcePlateDataChannels.V2.Fx ];
        // All six keys are looked up once here rather than once per frame.
        var indexFy = ChannelV2ToSerializedChannelIndex[ ForcePlateDataChannels.V2.Fy ];
        var indexFz = ChannelV2ToSerializedChannelIndex[ ForcePlateDataChannels.V2.Fz ];
        var indexMx = ChannelV2ToSerializedChannelIndex[ ForcePlateDataChannels.V2.Mx ];
        var indexMy = ChannelV2ToSerializedChannelIndex[ ForcePlateDataChannels.V2.My ];
        var indexMz = ChannelV2ToSerializedChannelIndex[ ForcePlateDataChannels.V2.Mz ];

        var protoSamples = frames.Select(
                                       f =>
                                       {
                                           // Each sample gets its own dictionary keyed 0 to 5,
                                           // holding the plain numeric values back in newtons and
                                           // newton-meters.
                                           return new ForcePlateSerializationDataSample( f.Time,
                                            new Dictionary< Int32, Double > { [ indexFx ] = f.Fx.Newtons, [ indexFy ] = f.Fy.Newtons, [ indexFz ] = f.Fz.Newtons, [ indexMx ] = f.Mx.NewtonMeters, [ indexMy ] = f.My.NewtonMeters,
                                                [ indexMz ] = f.Mz.NewtonMeters } );
                                       } )
                                   .ToList();

        // The rotation is cast to Int32 degrees, which truncates, for example 89.7 degrees is
        // stored as 89. Schema 1 marks this six-channel layout.
        return new ForcePlateSerializationData( frames.Count, (Int32) forcePlateDeviceType, 0, KilogramUnitEnumValue, (Int32) ForcePlateDataVersion.V2, ( Int32 ) rotationCcw.Degrees, protoSamples, SchemaVersion: 1 );
    }

    private ForcePlateSerializationData ConvertToSerializationDataFromV1OrOlder( IReadOnlyCollection< RawForceSample > rawForceSamples, ForcePlateDataVersion version, ForcePlateDeviceType forcePlateType, Angle rotationCcw )
    {
        // Lookup indices at serialization time (rare, consistent for all frames)
        var indexFrontLeftZ  = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.FrontLeftZ ];
        var indexFrontRightZ = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.FrontRightZ ];
        var indexBackLeftZ   = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.BackLeftZ ];
        var indexBackRightZ  = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.BackRightZ ];
        var indexFrontX      = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.FrontX ];
        var indexBackX       = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.BackX ];
        var indexMiddleY     = ChannelV1ToSerializedChannelIndex[ ForcePlateDataChannels.V1.MiddleY ];

        var protoSamples = rawForceSamples.Select(
                                           frame =>
                                           {
                                               // Build channel values dictionary at serialization time
                                               var channelValues = new Dictionary< Int32, Double >
                                               {
                                                   [ indexFrontLeftZ ]  = frame[ 4 ],
                                                   [ indexFrontRightZ ] = frame[ 5 ],
                                                   [ indexBackLeftZ ]   = frame[ 2 ],
                                                   [ indexBackRightZ ]  = frame[ 3 ],
                                                   [ indexFrontX ]      = frame[ 6 ],
                                                   [ indexBackX ]       = frame[ 7 ],
                                                   [ indexMiddleY ]     = frame[ 8 ]
                                               };

                                               return new ForcePlateSerializationDataSample( frame.Time, channelValues );
                                           } )
                                       .ToList();

        // Keeps the incoming version (0 or 1) and marks schema 0.
        return new ForcePlateSerializationData( rawForceSamples.Count, (Int32) forcePlateType, 0, 4, (Int32) version, ( Int32 ) rotationCcw.Degrees, protoSamples, SchemaVersion: 0 );
    }

    private ForceData ConvertFromSerializationData( ForcePlateSerializationData sData )
    {
        // The stored integer is cast back to the device type without a range check.
        var forcePlateDeviceType = ( ForcePlateDeviceType ) sData.ForcePlateType;
        
        // Missing or empty samples yield an empty ForceData with the stored version and rotation
        // rather than an error.
        if (sData.Samples == null || sData.Samples.Count == 0)
        {
            Log.Model.Warn("No samples in force data.");
            return new ForceData( ( ForcePlateDataVersion ) sData.Version, forcePlateDeviceType, sData.RotationCcw.Degrees(), [ ] );
        }

        // variable channels
        var firstSample = sData.Samples.First();

        // The first sample's keys define the channel layout for the whole recording.
        var firstFrameChannelIndices = firstSample.ChannelValues.Keys;

        // SequenceEqual checks order as well as membership, so every sample must list the same
        // keys in the same order as the first.
        if (sData.Samples.Any(v => v.ChannelValues.Keys.SequenceEqual(firstFrameChannelIndices) == false))
        {
            throw new ArgumentException("Serialized force data has channel indices that vary, this is not supported");
        }

        // Convert serialized indices to semantic indices once
        var semanticChannelIndices = firstFrameChannelIndices
                                    .Select(v => GetChannelIndexFromSerializedChannelIndex(v, sData.Version))
                                    .ToArray();

        // Computed once and passed to every frame, since all frames share the same channel layout.
        var indicesLookup = RawForceSample.CalculateIndicesLookup(semanticChannelIndices);

        var frames = new RawForceSample[sData.Samples.Count];

        for (int i = 0; i < sData.Samples.Count; i++)
        {
            var sample = sData.Samples[i];

            // Values are taken in dictionary enumeration order, matching the key order above, and
            // narrowed from double to float, which loses precision.
            var allChannelValues = sample.ChannelValues.Values.Select(v => ( Single ) v).ToArray();

            var frame = new RawForceSample( semanticChannelIndices,
                indicesLookup,
                allChannelValues,
                sample.Time );
            
            frames[ i ] = frame;
        }

        return new ForceData( ( ForcePlateDataVersion ) sData.Version, forcePlateDeviceType, sData.RotationCcw.Degrees(), frames );
    }

    /// <summary>
    /// Versions 0 and 1 use the first map and version 2 the second; any other version throws.
    /// </summary>
    private Int32 GetChannelIndexFromSerializedChannelIndex( Int32 serializedChannelIndex, Int32 forcePlateDataVersion )
    {
        if ( forcePlateDataVersion == 0 || forcePlateDataVersion == 1 )
        {
            return ( Int32 ) ChannelV1ToSerializedChannelIndexInverse[ serializedChannelIndex ];
        }
        else if ( forcePlateDataVersion == 2 )
        {
            return ( Int32 ) ChannelV2ToSerializedChannelIndexInverse[ serializedChannelIndex ];
        }
        else
        {
            throw new NotImplementedException( "Force plate data version: " + forcePlateDataVersion );
        }
    }

    private static ForceData ConvertFromLegacyData( LegacyV1_ForcePlateData data )
    {
        // Legacy data has no rotation, so it loads as 0 degrees and always as version V0.
        var rotationCcw = 0.Degrees();

        var forcePlateType = data.ForcePlateType;
        
        // empty data
        if (data.ChannelData == null)
        {
            // Null channel data gives an empty recording instead of an exception.
            return new ForceData( ForcePlateDataVersion.V0, forcePlateType, rotationCcw, [ ] );
        }

        // populated data
        var multiChannelFrameMuxer = new MultiChannelFrameMuxer<TimeSample<Single>>();

        // Each channel's samples are queued under their channel key, with values narrowed to
        // float.
        foreach (var (key, value) in data.ChannelData)
        {
            multiChannelFrameMuxer.EnqueueChannelSamples(key,
                value.Select(dataInfo => new TimeSample<float>(dataInfo.Time, (float)dataInfo.Value)));
        }

        // Merges the per-channel time series into multi-channel frames.
        var muxedData = multiChannelFrameMuxer.Mux();

        // Unlike the protobuf path, each frame carries its own channel index array, so frames may
        // differ in which channels they hold.
        var frames = muxedData.Select( s => new RawForceSample( s.ChannelIndices.ToArray(), s.ChannelSamples.Select(  v => v.Data ).ToArray(), s.Time) );

        // Forces the lazy projection to run exactly once before the frames are handed to
        // ForceData.
        var muxedSamples = frames.ToList();

        var result = new List<RawForceSample>();
        result.AddRange(muxedSamples);

        return new ForceData( ForcePlateDataVersion.V0, forcePlateType, rotationCcw, result );
    }
}
