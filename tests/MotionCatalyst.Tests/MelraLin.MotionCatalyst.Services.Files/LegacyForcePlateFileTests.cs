/*
 * Checks that the force plate serializer reads legacy .dat recordings: it builds one such stream
 * byte by byte, then reads it back. The nested builder writes single records of the binary
 * formatter's stream format. The recording method calls it in the order that format requires:
 * header, library, the root object with its member values, then each referenced object under a
 * unique id, and the end record. Class metadata is written in full the first time a class appears,
 * and later objects of that class point back to it by object id. The reader must group the channel
 * samples into frames by time and refuse input that is not such a stream.
 */
using System.Text;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;
using TelnoRen.Collect.HardwareVersions;
using Xunit;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace MotionCatalyst.Tests.Services.Files
{
    /// <summary>
    /// Force plate recordings of the first program generation (.dat) were written with the .NET
    /// binary formatter; they are read without it, from the record structure of the stream.
    /// </summary>
    public class LegacyForcePlateFileTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void A_binary_formatted_recording_is_read_into_frames_by_time()
        {
            var file = Path.Combine(_folder.Root.FullName, "take.dat");
            // There are two channels, 2 and 3, with samples at the same two times, so reading
            // should give two frames, each holding one value per channel.
            File.WriteAllBytes(file, WriteLegacyRecording(
                personWeight: 81.5,
                deviceType: 3, // NI9237
                new Dictionary<int, (double Value, TimeSpan Time)[]>
                {
                    [2] = [(10.5, TimeSpan.FromMilliseconds(1)), (11.5, TimeSpan.FromMilliseconds(2))],
                    [3] = [(20.5, TimeSpan.FromMilliseconds(1)), (21.5, TimeSpan.FromMilliseconds(2))],
                }));

            using var serializer = new ForcePlateDataSerializer();
            var data = serializer.LoadDataFromFile(file, out var serializationVersion);

            // The written stream has no fields for a data version or a rotation, and the reader
            // reports serialization version 0, data version V0 and a rotation of 0 degrees for it.
            Assert.Equal(0, serializationVersion);
            Assert.Equal(ForcePlateDataVersion.V0, data.Version);
            Assert.Equal(ForcePlateDeviceType.NI9237, data.ForcePlateType);
            Assert.Equal(0, data.RotationCcw.Degrees);
            var frames = data.GetFrames();
            Assert.Equal([TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(2)], frames.Select(f => f.Time));
            // Values written as double come back as float and are indexed within each frame by
            // channel number.
            Assert.Equal([10.5f, 11.5f], frames.Select(f => f[2]));
            Assert.Equal([20.5f, 21.5f], frames.Select(f => f[3]));
        }

        [Fact]
        public void A_dat_file_that_is_not_binary_formatted_is_refused()
        {
            var file = Path.Combine(_folder.Root.FullName, "take.dat");
            // Plain text has no valid header record, so the serializer must throw
            // InvalidDataException instead of returning data.
            File.WriteAllText(file, "not a recording");

            using var serializer = new ForcePlateDataSerializer();

            Assert.Throws<InvalidDataException>(() => serializer.LoadDataFromFile(file, out _));
        }

        /// <summary>
        /// Writes the records the binary formatter wrote for the old ForcePlateData: auto-property
        /// backing fields, enums as nested value records, the channel dictionary and its lists
        /// written after the root and joined by references.
        /// </summary>
        private static byte[] WriteLegacyRecording(double personWeight, int deviceType, Dictionary<int, (double Value, TimeSpan Time)[]> channels)
        {
            var w = new Nrbf();
            // The root object gets id 1, which the first class record below defines.
            w.Header(rootId: 1);
            // Library id 2 is the id that every user-class record and user-class member type below
            // points to.
            w.Library(2, "TelnoRen.Collect, Version=1.0.0.0");

            // The root's members are listed in order. The enum member is a class of library 2 and
            // the dictionary is a system class, so their values follow as records rather than raw
            // bytes.
            w.ClassWithMembersAndTypes(1, "TelnoRen.Collect.ForcePlateData", 2,
                ("<PersonWeight>k__BackingField", Nrbf.Primitive(Nrbf.DoubleType)),
                ("<Count>k__BackingField", Nrbf.Primitive(Nrbf.Int32Type)),
                ("<ForcePlateType>k__BackingField", Nrbf.Class("TelnoRen.Collect.ForcePlateDeviceType", 2)),
                ("<ChannelData>k__BackingField", Nrbf.SystemClass("System.Collections.Generic.Dictionary`2[[System.Int32],[TelnoRen.Collect.DataInfoList]]")));
            // Member values follow the metadata in the same order: the weight, then Count set to
            // the first channel's sample count, then the enum inline as its own record, and for
            // the dictionary only a reference to object 3, which is written later.
            w.Double(personWeight);
            w.Int32(channels.Values.First().Length);
            // The enum is a value record whose single member value__ holds the numeric device
            // type.
            w.ClassWithMembersAndTypes(2, "TelnoRen.Collect.ForcePlateDeviceType", 2, ("value__", Nrbf.Primitive(Nrbf.Int32Type)));
            w.Int32(deviceType);
            w.Reference(3);

            w.SystemClassWithMembersAndTypes(3, "System.Collections.Generic.Dictionary`2[[System.Int32],[TelnoRen.Collect.DataInfoList]]",
                ("Version", Nrbf.Primitive(Nrbf.Int32Type)),
                ("Comparer", Nrbf.SystemClass("System.Collections.Generic.GenericEqualityComparer`1[[System.Int32]]")),
                ("HashSize", Nrbf.Primitive(Nrbf.Int32Type)),
                ("KeyValuePairs", Nrbf.SystemClass("System.Collections.Generic.KeyValuePair`2[[System.Int32],[TelnoRen.Collect.DataInfoList]][]")));
            // The dictionary's values are written in member order. Version is the channel count,
            // the comparer and the pair array are references to ids 4 and 5, and HashSize is 3.
            w.Int32(channels.Count);
            w.Reference(4);
            w.Int32(3);
            w.Reference(5);

            // The comparer has no members, so its record carries only its id, its name and a
            // member count of zero.
            w.SystemClassWithMembersAndTypes(4, "System.Collections.Generic.GenericEqualityComparer`1[[System.Int32]]");

            // Ids 1 to 5 are taken by the fixed objects above. Ids counted up from 100 stay clear
            // of them and are handed out in write order, so no id is used twice.
            int next = 100;
            var lists = new List<(int Id, (double Value, TimeSpan Time)[] Samples)>();
            // The pair array holds its elements inline, with one pair record per channel.
            w.BinaryArray(5, channels.Count, Nrbf.SystemClass("System.Collections.Generic.KeyValuePair`2[[System.Int32],[TelnoRen.Collect.DataInfoList]]"));
            // This holds the id of the first pair, whose record carries the full metadata. Later
            // pairs reuse that metadata by this id.
            int? pairMetadata = null;
            foreach (var (channel, samples) in channels)
            {
                int pairId = next++;
                if (pairMetadata is null)
                {
                    w.SystemClassWithMembersAndTypes(pairId, "System.Collections.Generic.KeyValuePair`2[[System.Int32],[TelnoRen.Collect.DataInfoList]]",
                        ("key", Nrbf.Primitive(Nrbf.Int32Type)),
                        ("value", Nrbf.Class("TelnoRen.Collect.DataInfoList", 2)));
                    pairMetadata = pairId;
                }
                else
                {
                    w.ClassWithId(pairId, pairMetadata.Value);
                }

                // Each pair's key is the channel number. Its value list is only referenced here
                // and is queued to be written after the array.
                w.Int32(channel);
                int listId = next++;
                w.Reference(listId);
                lists.Add((listId, samples));
            }

            // Each channel's list: a read-only collection over a collection over a List<T> and its
            // backing array.
            int? readOnlyMetadata = null, collectionMetadata = null, listMetadata = null, dataInfoMetadata = null, unitMetadata = null;
            // readOnlyId is the id the pair already referenced, so the record written here
            // resolves that reference.
            foreach (var (readOnlyId, samples) in lists)
            {
                // Each channel needs three more objects below its read-only list, and each gets
                // its own fresh id.
                int collectionId = next++, listId = next++, arrayId = next++;
                // The same first-time metadata rule as for the pairs applies, tracked separately
                // for each of the five classes in the chain.
                if (readOnlyMetadata is null)
                {
                    w.ClassWithMembersAndTypes(readOnlyId, "TelnoRen.Collect.DataInfoList", 2,
                        ("ReadOnlyCollection`1+list", Nrbf.SystemClass("System.Collections.Generic.IList`1[[TelnoRen.Collect.DataInfo]]")));
                    readOnlyMetadata = readOnlyId;
                }
                else
                {
                    w.ClassWithId(readOnlyId, readOnlyMetadata.Value);
                }

                // The read-only list's single member is a reference to the collection, whose
                // record follows immediately.
                w.Reference(collectionId);

                if (collectionMetadata is null)
                {
                    w.ClassWithMembersAndTypes(collectionId, "TelnoRen.Collect.DataInfoCollection", 2,
                        ("Collection`1+items", Nrbf.SystemClass("System.Collections.Generic.IList`1[[TelnoRen.Collect.DataInfo]]")));
                    collectionMetadata = collectionId;
                }
                else
                {
                    w.ClassWithId(collectionId, collectionMetadata.Value);
                }

                // The collection's single member is a reference to the List<T>, whose record
                // follows immediately.
                w.Reference(listId);

                if (listMetadata is null)
                {
                    w.SystemClassWithMembersAndTypes(listId, "System.Collections.Generic.List`1[[TelnoRen.Collect.DataInfo]]",
                        ("_items", Nrbf.Class("TelnoRen.Collect.DataInfo[]", 2)),
                        ("_size", Nrbf.Primitive(Nrbf.Int32Type)),
                        ("_version", Nrbf.Primitive(Nrbf.Int32Type)));
                    listMetadata = listId;
                }
                else
                {
                    w.ClassWithId(listId, listMetadata.Value);
                }

                // The list's first member is a reference to its backing array. Its _size and
                // _version members are then both written as the sample count.
                w.Reference(arrayId);
                w.Int32(samples.Length);
                w.Int32(samples.Length);

                // The element type is a user class in library 2, so each element follows as a full
                // object record.
                w.BinaryArray(arrayId, samples.Length, Nrbf.Class("TelnoRen.Collect.DataInfo", 2));
                foreach (var (value, time) in samples)
                {
                    int dataInfoId = next++;
                    if (dataInfoMetadata is null)
                    {
                        w.ClassWithMembersAndTypes(dataInfoId, "TelnoRen.Collect.DataInfo", 2,
                            ("<Value>k__BackingField", Nrbf.Primitive(Nrbf.DoubleType)),
                            ("<Unit>k__BackingField", Nrbf.Class("TelnoRen.Collect.SIUnitTypes", 2)),
                            ("<Time>k__BackingField", Nrbf.Primitive(Nrbf.TimeSpanType)));
                        dataInfoMetadata = dataInfoId;
                    }
                    else
                    {
                        w.ClassWithId(dataInfoId, dataInfoMetadata.Value);
                    }

                    // The sample's values come in member order: the value, then the unit enum as
                    // its own record, then the time as a TimeSpan primitive, written as its 8-byte
                    // tick count.
                    w.Double(value);
                    int unitId = next++;
                    if (unitMetadata is null)
                    {
                        w.ClassWithMembersAndTypes(unitId, "TelnoRen.Collect.SIUnitTypes", 2, ("value__", Nrbf.Primitive(Nrbf.Int32Type)));
                        unitMetadata = unitId;
                    }
                    else
                    {
                        w.ClassWithId(unitId, unitMetadata.Value);
                    }

                    w.Int32(7); // Newton
                    w.Int64(time.Ticks);
                }
            }

            // The end record closes the stream. Flushing pushes buffered writer output into the
            // memory stream before ToArray copies it.
            w.End();
            return w.ToArray();
        }

        /// <summary>Writes records of the binary formatter's stream format.</summary>
        private sealed class Nrbf
        {
            /// <summary>
            /// These are the type codes the format assigns to the double, Int32 and TimeSpan
            /// primitives.
            /// </summary>
            public const byte DoubleType = 6, Int32Type = 8, TimeSpanType = 12;
            private readonly MemoryStream _stream = new MemoryStream();
            private readonly BinaryWriter _w;

            public Nrbf()
            {
                // BinaryWriter writes strings with a 7-bit encoded length prefix, which is the
                // string form the format uses. UTF-8 sets the encoding of the characters.
                _w = new BinaryWriter(_stream, Encoding.UTF8);
            }

            /// <summary>
            /// These build member type descriptors. The first item is the binary type code (0
            /// primitive, 3 system class, 4 class), and the second is the extra information that
            /// AdditionalInfo writes for it.
            /// </summary>
            public static (byte Type, object Info) Primitive(byte primitive) => (0, primitive);
            public static (byte Type, object Info) SystemClass(string name) => (3, name);
            public static (byte Type, object Info) Class(string name, int library) => (4, (name, library));

            /// <summary>
            /// The header record 0 holds the root id, a header id of -1, then major version 1 and
            /// minor version 0.
            /// </summary>
            public void Header(int rootId)
            {
                _w.Write((byte)0);
                _w.Write(rootId);
                _w.Write(-1);
                _w.Write(1);
                _w.Write(0);
            }

            /// <summary>
            /// Record 12 names a library and gives it the id that class records point to.
            /// </summary>
            public void Library(int id, string name)
            {
                _w.Write((byte)12);
                _w.Write(id);
                _w.Write(name);
            }

            /// <summary>
            /// Record 5 is a class with member names and types. Unlike the system-class record 4,
            /// it ends with the library id.
            /// </summary>
            public void ClassWithMembersAndTypes(int id, string name, int library, params (string Name, (byte Type, object Info) Type)[] members)
            {
                _w.Write((byte)5);
                ClassInfoAndTypes(id, name, members);
                _w.Write(library);
            }

            public void SystemClassWithMembersAndTypes(int id, string name, params (string Name, (byte Type, object Info) Type)[] members)
            {
                _w.Write((byte)4);
                ClassInfoAndTypes(id, name, members);
            }

            /// <summary>
            /// Record 1 defines a new object that reuses the metadata of the object metadataId. Its
            /// member values follow just as after a full class record.
            /// </summary>
            public void ClassWithId(int id, int metadataId)
            {
                _w.Write((byte)1);
                _w.Write(id);
                _w.Write(metadataId);
            }

            /// <summary>
            /// Record 7 writes the id, the array kind, a rank of 1, the length, then the element
            /// type code and its extra information.
            /// </summary>
            public void BinaryArray(int id, int length, (byte Type, object Info) elementType)
            {
                _w.Write((byte)7);
                _w.Write(id);
                _w.Write((byte)0); // single-dimensional
                _w.Write(1);
                _w.Write(length);
                _w.Write(elementType.Type);
                AdditionalInfo(elementType);
            }

            /// <summary>
            /// Record 9 stands in for a member value whose object is written elsewhere in the
            /// stream under that id.
            /// </summary>
            public void Reference(int id)
            {
                _w.Write((byte)9);
                _w.Write(id);
            }

            /// <summary>
            /// These write raw member values with no record type, which is how primitives inside a
            /// class record are stored.
            /// </summary>
            public void Double(double value) => _w.Write(value);
            public void Int32(int value) => _w.Write(value);
            public void Int64(long value) => _w.Write(value);

            public void End()
            {
                _w.Write((byte)11);
                _w.Flush();
            }

            public byte[] ToArray() => _stream.ToArray();

            /// <summary>
            /// This writes the class id, name and member count, then three blocks in member order:
            /// all member names, all binary type codes, and all extra information.
            /// </summary>
            private void ClassInfoAndTypes(int id, string name, (string Name, (byte Type, object Info) Type)[] members)
            {
                _w.Write(id);
                _w.Write(name);
                _w.Write(members.Length);
                foreach (var member in members)
                {
                    _w.Write(member.Name);
                }

                foreach (var member in members)
                {
                    _w.Write(member.Type.Type);
                }

                foreach (var member in members)
                {
                    AdditionalInfo(member.Type);
                }
            }

            private void AdditionalInfo((byte Type, object Info) type)
            {
                // The branch is chosen by the runtime type of Info. A byte is a primitive code, a
                // string is a system class name, and a name with an int is a user class and its
                // library id. Any other object writes nothing.
                switch (type.Info)
                {
                    case byte primitive:
                        _w.Write(primitive);
                        break;
                    case string systemClass:
                        _w.Write(systemClass);
                        break;
                    // The boxed (string, int) tuple built by Class matches ValueTuple<string, int>
                    // here.
                    case ValueTuple<string, int> userClass:
                        _w.Write(userClass.Item1);
                        _w.Write(userClass.Item2);
                        break;
                }
            }
        }
    }
}
