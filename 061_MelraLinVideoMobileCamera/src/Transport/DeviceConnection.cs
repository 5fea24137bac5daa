// The preview-frame, file-transfer-chunk and ping-reply layouts are stated nowhere else, so they use the control messages' framing (type byte + 4-byte big-endian length) with the fields their readers use, in the order the Protocol types declare them.
using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Protocol;
using MelraLin.Video.MobileCamera.Security;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// One phone's link: reads the frames of every stream of its transport and sends control
/// messages on the control stream.
/// </summary>
/// <remarks>
/// <para>Every frame on every stream is [1 byte <see cref="MessageType"/>][4-byte BE length][payload].</para>
/// <list type="bullet">
///   <item><see cref="MessageType.Control"/>: the payload is one serialized
///         <see cref="ControlMessage"/> ([ControlMessageType][4-byte BE length][JSON]).</item>
///   <item><see cref="MessageType.Preview"/>: the payload is the fields of
///         <see cref="EncodedVideoFrame"/> in order, big-endian: DeviceId (2), Sequence (2),
///         Timestamp (8), FrameNumber (2), IsKeyframe (1, nonzero = true), Orientation (1),
///         Flags (1), then the encoded data to the end of the payload.</item>
///   <item><see cref="MessageType.FileTransfer"/>: one chunk of a file: filename (2-byte BE
///         length + UTF-8), file size (8), the seven <see cref="ClockSyncTimingData"/> fields
///         (six Int64 then the Double skew), then the chunk bytes to the end of the payload.
///         Chunks of one file follow each other in order on one stream; the file is complete
///         when the bytes received reach the file size.</item>
/// </list>
/// <para>The reply to a ping is an Event control message whose JSON names
/// <c>"event": "pong"</c> and carries <c>t1</c> (the ping's desktop time), <c>t2</c> (phone
/// receive time) and <c>t3</c> (phone send time), all in microseconds.</para>
/// </remarks>
public sealed class DeviceConnection : IDisposable
{
    /// <summary>Same cap as the QUIC stream handler's message limit (100 MB).</summary>
    private const int MaxFrameLength = 100 * 1024 * 1024;

    private const int PreviewHeaderLength = 2 + 2 + 8 + 2 + 1 + 1 + 1;
    private const int ClockSyncFieldsLength = 6 * 8 + 8;

    private readonly IClientConnection _client;
    private readonly string _outputDirectory;
    private readonly IPrecisionClock _clock;
    private readonly CancellationTokenSource _cts = new();
    private readonly HashSet<IStreamHandler> _readingStreams = new(ReferenceEqualityComparer.Instance);
    private readonly object _syncRoot = new();
    private int _disconnectRaised;
    private int _firstFrameSeen;
    private bool _ringBufferReady;
    private volatile bool _isDisposed;
    private volatile bool _wasIntentionalDisconnect;

    public DeviceConnection(IClientConnection client, string outputDirectory, IPrecisionClock clock)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _outputDirectory = outputDirectory;
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        ConnectionType = client switch
        {
            TcpClientConnection => ConnectionType.USB,
            QuicClientConnection => ConnectionType.WiFi,
            _ => ConnectionType.Unknown
        };
        ClockSyncFilter = new ClockSyncFilter(ConnectionType);
    }

    public event EventHandler<PairingRequestMessage>? PairingRequestReceived;
    public event EventHandler<EncodedVideoFrame>? FrameReceived;
    public event EventHandler? Disconnected;
    /// <summary>Raised once, for the first preview frame, with the connection's device id.</summary>
    public event EventHandler<string>? FirstFrameReceived;
    public event EventHandler<StatusMessage>? StatusReceived;
    public event EventHandler<FileTransferProgressEventArgs>? FileTransferProgress;
    public event EventHandler<FileTransferCompleteEventArgs>? FileTransferComplete;
    public event EventHandler<FileTransferFailedEventArgs>? FileTransferFailed;
    /// <summary>Raised when a status reports a device name or model other than the one known.</summary>
    public event EventHandler<(string DeviceName, string DeviceModel)>? DeviceInfoUpdated;
    public event EventHandler<bool>? RingBufferReadyChanged;
    public event EventHandler<AudioTriggerEventArgs>? AudioTriggerReceived;
    public event EventHandler<AudioLevelEventArgs>? AudioLevelReceived;
    /// <summary>Raised after each ping reply is fed to the clock filter.</summary>
    public event EventHandler<(long OffsetMs, long RttMs)>? TimeSyncUpdated;

    public string ConnectionId => _client.ConnectionId;

    /// <summary>Null until a pairing request, status or first preview frame names the device.</summary>
    public string? DeviceId { get; private set; }
    public string? DeviceName { get; private set; }
    public string? DeviceModel { get; private set; }
    public ConnectionType ConnectionType { get; }
    public ClockSyncFilter ClockSyncFilter { get; }

    /// <summary>The codec last selected through <see cref="SendSelectCodecAsync"/>; null before.</summary>
    public string? NegotiatedCodec { get; private set; }

    /// <summary>True when this side closed the link or the phone ended the control stream cleanly.</summary>
    public bool WasIntentionalDisconnect => _wasIntentionalDisconnect;
    public bool IsDisposed => _isDisposed;
    public long ClockOffsetMs => ClockSyncFilter.EstimatedOffsetMs;
    public long RoundTripMs => ClockSyncFilter.EstimatedRttMs;

    /// <summary>
    /// Starts reading the control stream and every stream the transport opens later.
    /// </summary>
    public void Start()
    {
        _client.Disconnected += OnClientDisconnected;
        _client.StreamOpened += OnStreamOpened;
        var control = _client.ControlStream;
        if (control != null)
            StartReading(control);
    }

    /// <summary>Binds this connection to a known device id (e.g. one found by its numeric id).</summary>
    public void SetDeviceId(string deviceId) => DeviceId = deviceId;

    /// <summary>Raises <see cref="Disconnected"/> if it has not been raised yet.</summary>
    public void NotifyClosed() => RaiseDisconnected();

    #region Sending

    public async Task SendMessageAsync(ControlMessage message, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(message);
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        var stream = _client.ControlStream
            ?? throw new InvalidOperationException($"Connection {ConnectionId} has no control stream");

        var body = message.Serialize();
        var frame = new byte[5 + body.Length];
        frame[0] = MessageType.Control;
        BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1, 4), body.Length);
        body.CopyTo(frame, 5);

        // One write per frame: the handler's write lock keeps concurrent frames whole.
        await stream.WriteAsync(frame, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    public Task SendCommandAsync(CommandType command, string? parameter = null, CancellationToken ct = default)
        => SendMessageAsync(new CommandMessage { Command = command, Parameter = parameter }, ct);

    public async Task SendSelectCodecAsync(string codec)
    {
        await SendMessageAsync(SelectCodecMessage.Create(codec)).ConfigureAwait(false);
        NegotiatedCodec = codec;
    }

    public Task SendSetExposureAsync(string mode, double? duration, float? iso)
        => SendMessageAsync(new SetExposureMessage { ExposureMode = mode, ExposureDuration = duration, Iso = iso });

    public Task SendSetWhiteBalanceAsync(string mode, float? temperature, float? tint)
        => SendMessageAsync(new SetWhiteBalanceMessage { WhiteBalanceMode = mode, Temperature = temperature, Tint = tint });

    /// <summary>Sends a ping stamped with the desktop clock (µs); the reply feeds the clock filter.</summary>
    public Task SendPingAsync() => SendMessageAsync(PingMessage.Create(NowUs()));

    public Task SendPairingResponseAsync(bool approved, ushort numericDeviceId, string? reason = null)
    {
        var deviceId = DeviceId ?? string.Empty;
        var message = approved
            ? PairingResponseMessage.CreateApproved(deviceId, TlsCertificateThumbprint(), Environment.MachineName, numericDeviceId)
            : PairingResponseMessage.CreateRejected(deviceId, reason);
        return SendMessageAsync(message);
    }

    public Task SendPairingCodeRequiredAsync(string deviceId)
        => SendMessageAsync(PairingResponseMessage.CreateCodeRequired(deviceId));

    /// <summary>Welcomes an already paired device back: an approval carrying its numeric id.</summary>
    public Task SendWelcomeAsync(ushort numericDeviceId) => SendPairingResponseAsync(true, numericDeviceId);

    public Task SendSetRingBufferParamsAsync(TimeSpan beforeTrigger, TimeSpan afterTrigger, CancellationToken ct = default)
        => SendMessageAsync(SetRingBufferParamsMessage.Create(beforeTrigger, afterTrigger), ct);

    /// <summary>Starts recording; frame 0 is anchored at the desktop clock's current time (µs).</summary>
    public Task SendStartRecordingAsync(string sessionId)
        => SendMessageAsync(StartRecordingMessage.Create(sessionId, NowUs()));

    /// <summary>Triggers; without a given desktop time the desktop clock's current time (µs) is sent.</summary>
    public Task SendTriggerAsync(string sessionId, long? triggerDesktopTimeUs)
        => SendMessageAsync(TriggerMessage.Create(sessionId, triggerDesktopTimeUs ?? NowUs()));

    private static string TlsCertificateThumbprint() => TlsCertificateManager.GetCertificateThumbprint();

    private long NowUs() => _clock.GetTimeSpan().Ticks / 10;

    #endregion

    #region Reading

    private void OnStreamOpened(object? sender, IStreamHandler stream) => StartReading(stream);

    private void OnClientDisconnected(object? sender, EventArgs e) => RaiseDisconnected();

    private void StartReading(IStreamHandler stream)
    {
        lock (_syncRoot)
        {
            // TCP announces its single stream both as ControlStream and through StreamOpened, and
            // QUIC replays open streams to a new subscriber: each stream gets one reader.
            if (_isDisposed || !_readingStreams.Add(stream))
                return;
        }
        _ = ReadLoopAsync(stream);
    }

    private async Task ReadLoopAsync(IStreamHandler stream)
    {
        var isControl = ReferenceEquals(stream, _client.ControlStream);
        var ct = _cts.Token;
        var first = new byte[1];
        var previewSequence = new SequenceGapTracker($"{ConnectionId}/preview");
        FileReceiveState? file = null;
        var cleanEnd = false;
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // A stream that ends before a frame's first byte ended cleanly; anywhere else it is
                // a cut frame.
                if (await stream.ReadAsync(first, ct).ConfigureAwait(false) == 0)
                {
                    cleanEnd = true;
                    break;
                }
                var length = BinaryPrimitives.ReadInt32BigEndian(await stream.ReadExactAsync(4, ct).ConfigureAwait(false));
                if (length < 0 || length > MaxFrameLength)
                    throw new InvalidDataException($"Invalid frame length {length} on connection {ConnectionId}");
                var payload = await stream.ReadExactAsync(length, ct).ConfigureAwait(false);

                try
                {
                    switch (first[0])
                    {
                        case MessageType.Control:
                            HandleControl(payload);
                            break;
                        case MessageType.Preview:
                            HandlePreview(payload, previewSequence);
                            break;
                        case MessageType.FileTransfer:
                            file = HandleFileChunk(payload, file);
                            break;
                        default:
                            Log.Video.Debug($"Skipping frame of unknown type 0x{first[0]:X2} ({length} bytes) on connection {ConnectionId}");
                            break;
                    }
                }
                catch (InvalidDataException ex)
                {
                    // A malformed payload is dropped; the framing itself is intact, so reading goes on.
                    Log.Video.Warn(ex, $"Dropped malformed frame of type 0x{first[0]:X2} on connection {ConnectionId}");
                }
            }
        }
        catch (Exception ex) when (TransportFaults.IsPeerGone(ex) || ex is EndOfStreamException or IOException)
        {
            Log.Video.Debug($"Stream closed on connection {ConnectionId}: {ex.Message}");
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, $"Reading stopped on connection {ConnectionId}");
        }
        finally
        {
            if (file is { WriteFailed: false })
                FailFile(file, "incomplete", $"Stream ended after {file.BytesReceived} of {file.FileSize} bytes of {file.Filename}");

            if (isControl)
            {
                if (cleanEnd)
                    _wasIntentionalDisconnect = true;
                RaiseDisconnected();
            }
        }
    }

    private void HandleControl(byte[] payload)
    {
        if (payload.Length < 5)
            throw new InvalidDataException($"Control frame of {payload.Length} bytes is shorter than its header");
        var jsonLength = BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(1, 4));
        if (jsonLength < 0 || jsonLength > payload.Length - 5)
            throw new InvalidDataException($"Control message length {jsonLength} exceeds its frame ({payload.Length - 5} bytes)");
        var type = (ControlMessageType)payload[0];
        var json = payload.AsSpan(5, jsonLength);

        // Event messages share one type byte: audio events and ping replies are told apart by
        // their "event" name, everything else is a plain EventMessage.
        if (type == ControlMessageType.Event && TryHandleNamedEvent(json))
            return;

        // ControlMessage.Deserialize takes the type byte followed directly by the JSON.
        var data = new byte[1 + jsonLength];
        data[0] = payload[0];
        json.CopyTo(data.AsSpan(1));
        var message = ControlMessage.Deserialize(data);
        switch (message)
        {
            case StatusMessage status:
                HandleStatus(status);
                break;
            case PairingRequestMessage request:
                if (!string.IsNullOrEmpty(request.DeviceId))
                    DeviceId = request.DeviceId;
                if (!string.IsNullOrEmpty(request.DeviceName))
                    DeviceName = request.DeviceName;
                if (!string.IsNullOrEmpty(request.DeviceModel))
                    DeviceModel = request.DeviceModel;
                PairingRequestReceived?.Invoke(this, request);
                break;
            case PairingCompleteMessage complete:
                Log.Video.Info($"Pairing complete from {DeviceId ?? ConnectionId}: success={complete.Success}");
                break;
            case EventMessage ev:
                Log.Video.Debug($"Event '{ev.EventName}' from {DeviceId ?? ConnectionId}");
                break;
            case null:
                Log.Video.Debug($"Unreadable control message of type {type} on connection {ConnectionId}");
                break;
            default:
                Log.Video.Debug($"Ignoring control message {message.MessageType} from {DeviceId ?? ConnectionId}");
                break;
        }
    }

    private bool TryHandleNamedEvent(ReadOnlySpan<byte> json)
    {
        string? name;
        long t1 = 0, t2 = 0, t3 = 0;
        try
        {
            using var doc = JsonDocument.Parse(json.ToArray());
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("event", out var ev)
                || ev.ValueKind != JsonValueKind.String)
                return false;
            name = ev.GetString();
            if (name == "pong")
            {
                t1 = root.GetProperty("t1").GetInt64();
                t2 = root.GetProperty("t2").GetInt64();
                t3 = root.GetProperty("t3").GetInt64();
            }
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            throw new InvalidDataException("Malformed event message", ex);
        }

        switch (name)
        {
            case "pong":
                ClockSyncFilter.Update(t1, t2, t3, NowUs());
                TimeSyncUpdated?.Invoke(this, (ClockSyncFilter.EstimatedOffsetMs, ClockSyncFilter.EstimatedRttMs));
                return true;
            case "audioTrigger":
            case "audioLevelUpdate":
                var audio = AudioEventMessage.DeserializePayload(json)
                    ?? throw new InvalidDataException($"Malformed {name} event");
                var deviceId = DeviceId ?? audio.DeviceId;
                if (audio.IsAudioTrigger)
                {
                    // Phone milliseconds to the desktop clock: subtract the phone-minus-desktop offset.
                    var phoneUs = (audio.TriggerTimestamp ?? audio.Timestamp) * 1000;
                    var desktopUs = phoneUs - ClockSyncFilter.EstimatedOffsetUs;
                    AudioTriggerReceived?.Invoke(this, new AudioTriggerEventArgs(deviceId, audio.Level, TimeSpan.FromTicks(desktopUs * 10)));
                }
                else
                {
                    AudioLevelReceived?.Invoke(this, new AudioLevelEventArgs(deviceId, audio.Level));
                }
                return true;
            default:
                return false;
        }
    }

    private void HandleStatus(StatusMessage status)
    {
        if (DeviceId == null && !string.IsNullOrEmpty(status.DeviceId))
            DeviceId = status.DeviceId;

        var nameChanged = !string.IsNullOrEmpty(status.DeviceName) && status.DeviceName != DeviceName;
        var modelChanged = !string.IsNullOrEmpty(status.DeviceModel) && status.DeviceModel != DeviceModel;
        if (nameChanged)
            DeviceName = status.DeviceName;
        if (modelChanged)
            DeviceModel = status.DeviceModel;

        StatusReceived?.Invoke(this, status);

        if (nameChanged || modelChanged)
            DeviceInfoUpdated?.Invoke(this, (DeviceName ?? string.Empty, DeviceModel ?? string.Empty));

        if (status.RingBufferReady != _ringBufferReady)
        {
            _ringBufferReady = status.RingBufferReady;
            RingBufferReadyChanged?.Invoke(this, _ringBufferReady);
        }
    }

    private void HandlePreview(byte[] payload, SequenceGapTracker sequence)
    {
        if (payload.Length < PreviewHeaderLength)
            throw new InvalidDataException($"Preview frame of {payload.Length} bytes is shorter than its {PreviewHeaderLength}-byte header");
        var span = payload.AsSpan();
        var frame = new EncodedVideoFrame
        {
            DeviceId = BinaryPrimitives.ReadUInt16BigEndian(span[0..]),
            Sequence = BinaryPrimitives.ReadUInt16BigEndian(span[2..]),
            Timestamp = BinaryPrimitives.ReadUInt64BigEndian(span[4..]),
            FrameNumber = BinaryPrimitives.ReadUInt16BigEndian(span[12..]),
            IsKeyframe = span[14] != 0,
            Orientation = span[15],
            Flags = span[16],
            Data = span[PreviewHeaderLength..].ToArray()
        };
        sequence.Observe(frame.Sequence);

        if (Interlocked.Exchange(ref _firstFrameSeen, 1) == 0)
        {
            // A link that has not named its device yet is known by the frames' numeric id.
            DeviceId ??= frame.DeviceId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            FirstFrameReceived?.Invoke(this, DeviceId);
        }
        FrameReceived?.Invoke(this, frame);
    }

    private FileReceiveState? HandleFileChunk(byte[] payload, FileReceiveState? file)
    {
        var span = payload.AsSpan();
        if (span.Length < 2)
            throw new InvalidDataException("File chunk without a filename");
        var nameLength = BinaryPrimitives.ReadUInt16BigEndian(span);
        var headerLength = 2 + nameLength + 8 + ClockSyncFieldsLength;
        if (span.Length < headerLength)
            throw new InvalidDataException($"File chunk of {span.Length} bytes is shorter than its {headerLength}-byte header");
        var filename = System.Text.Encoding.UTF8.GetString(span.Slice(2, nameLength));
        var pos = 2 + nameLength;
        var fileSize = BinaryPrimitives.ReadInt64BigEndian(span[pos..]);
        pos += 8;
        var clockSync = new ClockSyncTimingData(
            Frame0AbsoluteTimeUs: BinaryPrimitives.ReadInt64BigEndian(span[pos..]),
            TriggerReceivedPhoneTimeUs: BinaryPrimitives.ReadInt64BigEndian(span[(pos + 8)..]),
            TriggerDesktopTimeUs: BinaryPrimitives.ReadInt64BigEndian(span[(pos + 16)..]),
            PhoneMinusDesktopOffsetUs: BinaryPrimitives.ReadInt64BigEndian(span[(pos + 24)..]),
            PtsSystemOffsetUs: BinaryPrimitives.ReadInt64BigEndian(span[(pos + 32)..]),
            OffsetUncertaintyUs: BinaryPrimitives.ReadInt64BigEndian(span[(pos + 40)..]),
            SkewPpm: BinaryPrimitives.ReadDoubleBigEndian(span[(pos + 48)..]));
        var data = span[headerLength..];

        if (file != null && file.Filename != filename)
        {
            if (!file.WriteFailed)
                FailFile(file, "interrupted", $"{file.Filename} was interrupted by {filename} after {file.BytesReceived} of {file.FileSize} bytes");
            file = null;
        }

        var deviceId = DeviceId ?? string.Empty;
        if (file is { WriteFailed: true })
        {
            // The rest of a file whose write failed is read past; its failure is already reported.
            file.BytesReceived += data.Length;
            return file.BytesReceived < fileSize ? file : null;
        }
        try
        {
            if (file == null)
            {
                Directory.CreateDirectory(_outputDirectory);
                // Only the name is taken from the phone; the file always lands in the output directory.
                var path = Path.Combine(_outputDirectory, Path.GetFileName(filename));
                file = new FileReceiveState(filename, path, fileSize);
                file.Stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            file.Stream.Write(data);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Log.Video.Error(ex, $"Failed to write {filename} from {deviceId}");
            file ??= new FileReceiveState(filename, string.Empty, fileSize);
            file.Stream?.Dispose();
            file.WriteFailed = true;
            file.BytesReceived += data.Length;
            FileTransferFailed?.Invoke(this, new FileTransferFailedEventArgs(deviceId, "writeFailed", ex.Message));
            return file.BytesReceived < fileSize ? file : null;
        }

        file.BytesReceived += data.Length;
        FileTransferProgress?.Invoke(this, new FileTransferProgressEventArgs(deviceId, filename, fileSize, file.BytesReceived));

        if (file.BytesReceived < fileSize)
            return file;

        file.Stream!.Dispose();
        Log.Video.Info($"Received {filename} ({file.BytesReceived} bytes) from {deviceId}");
        FileTransferComplete?.Invoke(this, new FileTransferCompleteEventArgs(deviceId, filename, file.Path, file.BytesReceived, clockSync));
        return null;
    }

    private void FailFile(FileReceiveState file, string code, string message)
    {
        try { file.Stream?.Dispose(); } catch (IOException) { }
        Log.Video.Warn($"File transfer failed ({code}): {message}");
        FileTransferFailed?.Invoke(this, new FileTransferFailedEventArgs(DeviceId ?? string.Empty, code, message));
    }

    private void RaiseDisconnected()
    {
        if (Interlocked.Exchange(ref _disconnectRaised, 1) != 0)
            return;
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    private sealed class FileReceiveState
    {
        public FileReceiveState(string filename, string path, long fileSize)
        {
            Filename = filename;
            Path = path;
            FileSize = fileSize;
        }

        public string Filename { get; }
        public string Path { get; }
        public long FileSize { get; }
        public FileStream? Stream { get; set; }
        public long BytesReceived { get; set; }
        public bool WriteFailed { get; set; }
    }

    #endregion

    public void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
        }
        _wasIntentionalDisconnect = true;
        _client.StreamOpened -= OnStreamOpened;
        try { _cts.Cancel(); } catch (ObjectDisposedException) { }
        try
        {
            _client.Dispose();
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, $"Error disposing transport of connection {ConnectionId}");
        }
        _client.Disconnected -= OnClientDisconnected;
    }
}
