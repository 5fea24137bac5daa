/*
 * One protobuf sample: its timestamp and a map from channel number to that channel's value at that
 * time.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.ForcePlate
{
	[ProtoContract]
	internal class ForcePlateSerializationDataSample
	{ 
		[ProtoMember(1)] public TimeSpan Time;
		[ProtoMember(2)] public readonly Dictionary<int, double> ChannelValues = new Dictionary<int, double>();
	}
}
