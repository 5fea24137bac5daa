/*
 * Gets the current UTC time from SNTP servers. The constructor fixes the server list, and
 * GetTimeAsync starts one query per server and hands those tasks to
 * LicensingTaskUtils.FirstSuccessfulTask. Each query sends a 48-byte client packet, rejects short,
 * non-server, kiss-o'-death or empty replies, and corrects the local receive time by the computed
 * clock offset.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Licensing.Utilities;

/// <summary>
/// Asks several SNTP servers (RFC 4330, UDP port 123) for the time at once; the first valid answer wins.
/// </summary>
internal sealed class SntpClient
{
	private const int SntpPort = 123;
	private const int PacketLength = 48;
	private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);
	/// <summary>
	/// SNTP timestamps count seconds from this UTC moment, so a zero transmit timestamp decodes to
	/// exactly this value.
	/// </summary>
	private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private readonly IReadOnlyList<string> _servers;

	public SntpClient(IEnumerable<string> servers)
	{
		ArgumentNullException.ThrowIfNull(servers);
		// ToList copies the sequence once, so later changes by the caller do not alter which
		// servers are asked.
		_servers = servers.ToList();
	}

	/// <summary>
	/// The current time according to the first server that answers correctly. Fails when none does.
	/// </summary>
	public Task<DateTimeOffset> GetTimeAsync()
	{
		return LicensingTaskUtils.FirstSuccessfulTask(_servers.Select(QueryServerAsync));
	}

	private static async Task<DateTimeOffset> QueryServerAsync(string server)
	{
		var request = new byte[PacketLength];
		// LI = 0 (no warning), VN = 3, Mode = 3 (client).
		request[0] = 0x1B;

		// One token bounds the send and the receive together to five seconds; on timeout the
		// awaited call throws and only this server's task fails.
		using var cts = new CancellationTokenSource(RequestTimeout);
		using var udp = new UdpClient();
		udp.Connect(server, SntpPort);

		DateTime sentUtc = DateTime.UtcNow;
		await udp.SendAsync(request, cts.Token);
		UdpReceiveResult result = await udp.ReceiveAsync(cts.Token);
		DateTime receivedUtc = DateTime.UtcNow;

		byte[] response = result.Buffer;
		if (response.Length < PacketLength)
			throw new SntpResponseException($"Response from {server} is too short ({response.Length} bytes).");

		int mode = response[0] & 0x07;
		if (mode != 4 && mode != 5)
			throw new SntpResponseException($"Response from {server} has mode {mode}, not server mode.");

		int stratum = response[1];
		if (stratum == 0)
			throw new SntpResponseException($"Server {server} sent a kiss-o'-death response.");

		DateTime serverReceiveUtc = ReadTimestamp(response, 32);
		DateTime serverTransmitUtc = ReadTimestamp(response, 40);
		if (serverTransmitUtc == NtpEpoch)
			throw new SntpResponseException($"Response from {server} has no transmit time.");

		// Clock offset as in RFC 4330: ((T2 - T1) + (T3 - T4)) / 2.
		TimeSpan offset = TimeSpan.FromTicks(((serverReceiveUtc - sentUtc) + (serverTransmitUtc - receivedUtc)).Ticks / 2);
		// Example: sent at 10.000 s, server received at 10.600 s, server sent at 10.601 s, reply
		// arrived at 10.200 s gives an offset of (0.600 + 0.401) / 2 = 0.5005 s, so the result is
		// 10.7005 s.
		return new DateTimeOffset(receivedUtc + offset, TimeSpan.Zero);
	}

	private static DateTime ReadTimestamp(byte[] packet, int offset)
	{
		ulong seconds = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(offset, 4));
		ulong fraction = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(offset + 4, 4));
		// The ulong arithmetic keeps seconds * 10^7 and fraction * 10^7 from overflowing. The
		// fraction is in units of 2^-32 s, so 0x80000000 gives 5,000,000 ticks, which is half a
		// second.
		long ticks = (long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32));
		return NtpEpoch.AddTicks(ticks);
	}
}
