// Stand-in for the Zeroconf library (mDNS/DNS-SD service discovery): browses for a service type
// with a multicast DNS PTR query (RFC 6762/6763) on each given network interface and collects the
// PTR, SRV and A records of the answers into hosts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(System.Net.IPAddress.Parse("224.0.0.251"), 5353);

        const ushort TypeA = 1;
        const ushort TypePtr = 12;
        const ushort TypeSrv = 33;

        /// <summary>
        /// Sends the query and listens for <paramref name="scanTime"/>; when nothing answered, tries
        /// again up to <paramref name="retries"/> more times after <paramref name="retryDelayMilliseconds"/>.
        /// Each host is also handed to <paramref name="callback"/> when given.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(
            string protocol,
            TimeSpan scanTime,
            int retries,
            int retryDelayMilliseconds,
            Action<IZeroconfHost> callback,
            CancellationToken cancellationToken,
            NetworkInterface[] netInterfacesToSendRequestOn)
        {
            var hosts = new List<IZeroconfHost>();
            for (var attempt = 0; attempt <= retries && hosts.Count == 0; attempt++)
            {
                if (attempt > 0)
                {
                    await Task.Delay(retryDelayMilliseconds, cancellationToken).ConfigureAwait(false);
                }

                var localAddresses = (netInterfacesToSendRequestOn ?? NetworkInterface.GetAllNetworkInterfaces())
                    .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                    .ToArray();

                var scans = localAddresses.Select(a => ScanAsync(a, protocol, scanTime, cancellationToken));
                var records = (await Task.WhenAll(scans).ConfigureAwait(false)).SelectMany(r => r).ToList();
                hosts = BuildHosts(protocol, records);
            }

            // Hosts reach the callback only after every scan has ended, one by one, unlike the
            // Zeroconf library, which hands each host to it as its answer arrives.
            if (callback != null)
            {
                foreach (var host in hosts)
                {
                    callback(host);
                }
            }

            return hosts;
        }

        static async Task<List<Record>> ScanAsync(IPAddress localAddress, string protocol, TimeSpan scanTime, CancellationToken cancellationToken)
        {
            var records = new List<Record>();
            try
            {
                using var client = new UdpClient(new IPEndPoint(localAddress, 0));
                var query = BuildQuery(protocol);
                await client.SendAsync(query, query.Length, MulticastEndPoint).ConfigureAwait(false);

                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeout.CancelAfter(scanTime);
                while (true)
                {
                    UdpReceiveResult result;
                    try
                    {
                        result = await client.ReceiveAsync(timeout.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    try
                    {
                        records.AddRange(ParseRecords(result.Buffer, result.RemoteEndPoint.Address));
                    }
                    catch (Exception)
                    {
                        // A malformed answer is skipped.
                    }
                }
            }
            catch (SocketException)
            {
                // An interface that cannot send multicast answers nothing.
            }

            cancellationToken.ThrowIfCancellationRequested();
            return records;
        }

        /// <summary>
        /// One question for the PTR records of the service type, asking for unicast answers.
        /// </summary>
        static byte[] BuildQuery(string protocol)
        {
            var bytes = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (var label in protocol.TrimEnd('.').Split('.'))
            {
                var labelBytes = Encoding.UTF8.GetBytes(label);
                bytes.Add((byte)labelBytes.Length);
                bytes.AddRange(labelBytes);
            }

            bytes.Add(0);
            bytes.AddRange(new byte[] { 0, (byte)TypePtr, 0x80, 1 });
            return bytes.ToArray();
        }

        static IEnumerable<Record> ParseRecords(byte[] message, IPAddress sender)
        {
            var offset = 4;
            var questions = ReadUInt16(message, ref offset);
            var count = ReadUInt16(message, ref offset) + ReadUInt16(message, ref offset) + ReadUInt16(message, ref offset);
            for (var i = 0; i < questions; i++)
            {
                ReadName(message, ref offset);
                offset += 4;
            }

            var records = new List<Record>();
            for (var i = 0; i < count; i++)
            {
                var record = new Record { Name = ReadName(message, ref offset), Sender = sender };
                record.Type = ReadUInt16(message, ref offset);
                offset += 6; // class and time to live
                var length = ReadUInt16(message, ref offset);
                var dataOffset = offset;
                // Only PTR and SRV targets and A addresses are read; the SRV port and TXT records
                // are dropped, unlike the Zeroconf library, whose services carry the port and the
                // TXT properties.
                switch (record.Type)
                {
                    case TypePtr:
                        record.Target = ReadName(message, ref dataOffset);
                        break;
                    case TypeSrv:
                        dataOffset += 6; // priority, weight and port
                        record.Target = ReadName(message, ref dataOffset);
                        break;
                    case TypeA when length == 4:
                        record.Address = new IPAddress(message.AsSpan(dataOffset, 4)).ToString();
                        break;
                }

                offset += length;
                records.Add(record);
            }

            return records;
        }

        static List<IZeroconfHost> BuildHosts(string protocol, List<Record> records)
        {
            var hosts = new List<IZeroconfHost>();
            var instances = records
                .Where(r => r.Type == TypePtr && SameName(r.Name, protocol))
                .Select(r => r.Target)
                .Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (var instance in instances)
            {
                var srv = records.FirstOrDefault(r => r.Type == TypeSrv && SameName(r.Name, instance));
                var a = srv == null ? null : records.FirstOrDefault(r => r.Type == TypeA && SameName(r.Name, srv.Target));
                var sender = records.First(r => r.Type == TypePtr && SameName(r.Target, instance)).Sender;

                hosts.Add(new Host(
                    instance.Split('.')[0],
                    a?.Address ?? sender.ToString(),
                    new Dictionary<string, IService> { [instance] = new Service() }));
            }

            return hosts;
        }

        static bool SameName(string a, string b) =>
            string.Equals(a?.TrimEnd('.'), b?.TrimEnd('.'), StringComparison.OrdinalIgnoreCase);

        static ushort ReadUInt16(byte[] message, ref int offset)
        {
            var value = (ushort)((message[offset] << 8) | message[offset + 1]);
            offset += 2;
            return value;
        }

        /// <summary>
        /// A domain name of length-prefixed labels, following compression pointers.
        /// </summary>
        static string ReadName(byte[] message, ref int offset)
        {
            var labels = new List<string>();
            var position = offset;
            var jumped = false;
            for (var hops = 0; hops < 64; hops++)
            {
                var length = message[position];
                if (length == 0)
                {
                    position++;
                    break;
                }

                if ((length & 0xC0) == 0xC0)
                {
                    var pointer = ((length & 0x3F) << 8) | message[position + 1];
                    if (!jumped)
                    {
                        offset = position + 2;
                    }

                    jumped = true;
                    position = pointer;
                    continue;
                }

                labels.Add(Encoding.UTF8.GetString(message, position + 1, length));
                position += length + 1;
            }

            if (!jumped)
            {
                offset = position;
            }

            return string.Join(".", labels) + ".";
        }

        sealed class Record
        {
            public string Name;
            public ushort Type;
            public string Target;
            public string Address;
            public IPAddress Sender;
        }

        sealed class Host : IZeroconfHost
        {
            public Host(string displayName, string ipAddress, IReadOnlyDictionary<string, IService> services)
            {
                DisplayName = displayName;
                IPAddress = ipAddress;
                Services = services;
            }

            public string DisplayName { get; }

            public string IPAddress { get; }

            public IReadOnlyDictionary<string, IService> Services { get; }
        }

        sealed class Service : IService
        {
        }
    }
}
