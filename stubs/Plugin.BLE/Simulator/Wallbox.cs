// Not part of Plugin.BLE: the simulated wallbox behind the Plugin.BLE stand-in (the device itself is
// not rebuilt here). It advertises "PrilalinBox_<serial>", exposes the configuration and OTA GATT
// services, reassembles request frames (DA 2E, command, length, payload, CRC-8) and answers each one
// with one reply frame (command + 1, status word, data), keeping what is written in memory.
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Simulator;

public sealed partial class Wallbox
{
    public const string NamePrefix = "PrilalinBox_";
    public const string SerialVariable = "PRILALIN_WALLBOX_SERIAL";
    public const string DefaultSerial = "23DB070001";

    public static readonly Guid ConfigurationServiceId = Uuid(0x0400);
    public static readonly Guid ConfigurationWriteId = Uuid(0x0401);
    public static readonly Guid ConfigurationIndicationId = Uuid(0x0402);

    // Status words (0 = success).
    private const ushort PROTOCOLERR = 0x1001, WRONGCRC = 0x1002, INVALIDPARAM = 0x1003, UNSUPPORTED = 0x1004,
        READONLY = 0x100C, TOOMANYARGS = 0x100D, ONGOINGCHARGE = 0x100E, USRIDNOTACK = 0x100F, NOTLOCKEDYET = 0x1010,
        UNSUPPORTEDMODE2 = 0x1018, SESSIONIDNOACK = 0x1019, NOPENDINGCHARGE = 0x1020;

    // Parameter variant types.
    private const byte Bool = 1, U8 = 2, U16 = 3, U32 = 4, I32 = 5, F32 = 6, String8 = 7;

    // EVSE states and the suspension reason the wallbox reports.
    public const byte Standby = 1, EVConnectedWaitAuth = 2, Charging = 3, EVConnectedAuthorized = 5;
    private const byte SuspendedByUser = 3;

    private const int CarCurrentMilliAmps = 16000, Volts = 230, ConnectionIntervalMs = 30;
    private static readonly int[] HouseLoadMilliAmps = [1800, 1200, 900];
    private static readonly (string Ssid, sbyte Rssi, byte Channel)[] Neighbours = [("HomeWiFi", -52, 6), ("Office-Guest", -67, 11), ("Neighbour-5G", -81, 36)];

    private static string _serialNumber = Environment.GetEnvironmentVariable(SerialVariable) is { Length: > 0 } s ? s : DefaultSerial;
    private static Wallbox _current;

    /// <summary>Serial of the simulated wallbox: PRILALIN_WALLBOX_SERIAL, else 23DB070001. Setting it
    /// puts a new wallbox (fresh state) in range.</summary>
    public static string SerialNumber
    {
        get => _serialNumber;
        set
        {
            _serialNumber = value;
            Interlocked.Exchange(ref _current, null)?.Disconnect();
        }
    }

    /// <summary>Whether the wallbox of a serial is three-phase (the host asks the backend's device
    /// profiles); unset, it is single-phase.</summary>
    public static Func<string, bool> IsThreePhase { get; set; }

    public static Wallbox Current => LazyInitializer.EnsureInitialized(ref _current, () => new Wallbox(_serialNumber));

    private readonly object _gate = new();
    private readonly Dictionary<ushort, Func<Reader, byte[]>> _commands;
    private readonly Dictionary<ushort, (byte Type, byte[] Value)> _parameters = new();
    private readonly Dictionary<ushort, byte[]> _modeConfigs;
    private readonly byte[][] _daySlots = [[], [], [], [], [], [], []];
    private readonly List<byte> _request = new();
    private readonly List<byte[]> _afterReply = new();
    private readonly List<ushort> _requests = new();
    private DateTime _requestAt;
    private Service[] _services;
    private Characteristic _replies;
    private int _link;
    private Task _outbox = Task.CompletedTask;
    private DateTime _offlineUntil;
    private DateTimeOffset _clock = DateTimeOffset.UtcNow;
    private DateTime _clockSetAt = DateTime.UtcNow;
    private short _utcOffsetMinutes;
    private byte _suspReason;
    private long _sessionId;
    private string _sessionUser;
    private uint _sessionStart;
    private double _chargedSeconds;
    private DateTime? _chargingSince;

    private Wallbox(string serial)
    {
        Serial = serial;
        Device = new Device(this, new Guid(MD5.HashData(Encoding.UTF8.GetBytes(NamePrefix + serial))), NamePrefix + serial);
        // Parameters by code: 1 autostart (0-2), 2 Arera, 3 Wi-Fi on, 4 SSID, 5 password, 6 three-phase (read-only, IsThreePhase),
        // 7 last parameter write time (read-only), 8 ThingsBoard token, 9 auto upgrade, 10 OCPP on, 11 OCPP link,
        // 13 OCPP id, 14 operating mode (0-5), 22 max installation current, 23 IEC 61851 mode 2, 24 externally
        // managed mode (0-2), 25 network scenario, 26 three-phase auto switch, 27 extended range CT sensor,
        // 28 dry contact, 29 max external charging current. Other codes are kept as first written.
        foreach (var (code, type, value) in new (ushort, byte, byte[])[]
                 {
                     (1, U8, [1]), (2, Bool, [0]), (3, Bool, [0]), (4, String8, []), (5, String8, []), (6, Bool, [(byte)(IsThreePhase?.Invoke(serial) == true ? 1 : 0)]),
                     (7, U32, W32(UnixNow)), (8, String8, []), (9, Bool, [1]), (10, Bool, [0]), (11, String8, []),
                     (13, String8, []), (14, U8, [0]), (22, U32, W32(32)), (23, Bool, [0]), (24, U8, [0]), (25, String8, []),
                     (26, Bool, [0]), (27, Bool, [0]), (28, U8, [0]), (29, U32, W32(32))
                 })
            _parameters[code] = (type, value);

        // Operating mode configurations, keyed by their Get command.
        _modeConfigs = new()
        {
            [0x1140] = W32(32000),                                                                         // standalone static: SCC limit
            [0x1240] = [1, 2, 3, ..W32(6000), ..W32(25), ..W32(25), ..W32(25), ..W32(0), 1, 0],           // master
            [0x1260] = [1, 2, 3, 1],                                                                      // slave: phases, slave id
            [0x1190] = [0, 0, ..W32(6000)],                                                               // standalone dynamic
            [0x1300] = [0, ..W32(3000)],                                                                  // self consumption
            [0x1610] = W32(6000)                                                                          // local master static
        };

        _commands = new()
        {
            [0x1000] = _ => [..W16(Hardware.Major), ..W16(Hardware.Minor), ..W16(Esp32.Major), ..W16(Esp32.Minor), ..W16(Stm32.Major), ..W16(Stm32.Minor)],
            [0x1002] = _ => [..W16(Hardware.Major), ..W16(Hardware.Minor), ..W16(Esp32.Major), ..W16(Esp32.Minor), ..W16(Esp32.Patch),
                             ..W16(Stm32.Major), ..W16(Stm32.Minor), ..W16(Stm32.Patch)],
            [0x1010] = SetParameters,
            [0x1020] = GetParameters,
            [0x1030] = r => SetClock(r.I32(), _utcOffsetMinutes, r),
            [0x1032] = r => SetClock(r.I32(), (short)r.U16(), r),
            [0x1050] = _ => WifiState(),
            [0x1070] = _ => StartWifiScan(),
            [0x10B0] = _ => [EvseState],
            [0x10C0] = r =>
            {
                CheckUser(r.S8());
                return W32(_sessionStart);
            },
            [0x10D0] = r =>
            {
                CheckUser(r.S8());
                return SessionData();
            },
            [0x10E0] = Unlock,
            [0x10F0] = SetDaySlots,
            [0x1100] = r => _daySlots[Day(r.U8())],
            [0x1110] = _ => [(byte)(!Flag(10) ? 0 : Text(11) != "" ? 2 : 3)],
            [0x1130] = r => SetModeConfig(r, 0x1140),
            [0x1180] = r => SetModeConfig(r, 0x1190),
            [0x1230] = r => SetModeConfig(r, 0x1240),
            [0x1250] = r => SetModeConfig(r, 0x1260),
            [0x1290] = r => SetModeConfig(r, 0x1300),
            [0x1140] = _ => _modeConfigs[0x1140],
            [0x1190] = _ => _modeConfigs[0x1190],
            [0x1240] = _ => _modeConfigs[0x1240],
            [0x1260] = _ => _modeConfigs[0x1260],
            [0x1300] = _ => _modeConfigs[0x1300],
            [0x1610] = _ => _modeConfigs[0x1610],
            [0x1210] = _ => SupplyGridCurrent(),
            [0x1220] = _ => [EvseState, _suspReason, 0],
            [0x1270] = Suspend,
            [0x1280] = Resume,
            [0x1320] = r => NetworkDevice(r.S8()),
            [0x1400] = SetDoubleThingsboardToken
        };
    }

    public string Serial { get; }

    internal Device Device { get; }

    public (ushort Major, ushort Minor) Hardware { get; set; } = (1, 0);

    public (ushort Major, ushort Minor, ushort Patch) Esp32 { get; set; } = (1, 2, 0);

    public (ushort Major, ushort Minor, ushort Patch) Stm32 { get; set; } = (1, 2, 0);

    /// <summary>The ESP32 and STM32 versions it runs, as "major.minor.patch".</summary>
    public (string Esp32, string Stm32) Versions => ($"{Esp32.Major}.{Esp32.Minor}.{Esp32.Patch}", $"{Stm32.Major}.{Stm32.Minor}.{Stm32.Patch}");

    /// <summary>EVSE state byte (1 standby, 2 EV connected waiting for authorisation, 3 charging, 5 EV
    /// connected and authorised). A car is plugged in at start.</summary>
    public byte EvseState { get; set; } = EVConnectedWaitAuth;

    public string LastUnlockUser { get; private set; }

    /// <summary>The user and id of the session the wallbox runs or holds paused; null and 0 when none.</summary>
    public string SessionUser => _sessionUser;

    public long SessionId => _sessionId;

    /// <summary>The power the wallbox charges at, in W; 0 when not charging.</summary>
    public int ChargingWatts => EvseState == Charging ? Watts : 0;

    /// <summary>Raised when a command changes the EVSE state, the session or the charging power, and when it
    /// restarts after a firmware update, as the wallbox reports it over its internet link.</summary>
    public static event Action<Wallbox> StateReported;

    public string SecondaryThingsboardToken { get; private set; } = "";

    /// <summary>The wallbox clock, at the UTC offset last written with the timestamp.</summary>
    public DateTimeOffset Clock => DateTimeOffset.FromUnixTimeSeconds(UnixNow).ToOffset(TimeSpan.FromMinutes(_utcOffsetMinutes));

    /// <summary>Commands received, in order (including rejected ones).</summary>
    public IReadOnlyList<ushort> Requests
    {
        get { lock (_gate) return _requests.ToArray(); }
    }

    public bool Connected => _services != null;

    internal bool Restarting => DateTime.UtcNow < _offlineUntil;

    internal bool Advertising => !Connected && !Restarting;

    /// <summary>The stored value of a parameter: bool, byte, ushort, uint, int, float or string; null if unknown.</summary>
    public object GetParameter(ushort code)
    {
        lock (_gate)
        {
            if (!_parameters.TryGetValue(code, out var p)) return null;
            return p.Type switch
            {
                Bool => p.Value[0] != 0,
                U8 => p.Value[0],
                U16 => BinaryPrimitives.ReadUInt16LittleEndian(p.Value),
                U32 => BinaryPrimitives.ReadUInt32LittleEndian(p.Value),
                I32 => BinaryPrimitives.ReadInt32LittleEndian(p.Value),
                F32 => BinaryPrimitives.ReadSingleLittleEndian(p.Value),
                _ => Encoding.UTF8.GetString(p.Value)
            };
        }
    }

    // ---- link -------------------------------------------------------------------------------

    internal void Connect()
    {
        lock (_gate)
        {
            if (DateTime.UtcNow < _offlineUntil) throw new DeviceConnectionException($"{Device.Name} is not reachable");
            if (Connected) return;
            var link = ++_link;
            _replies = new Characteristic(this, link, ConfigurationIndicationId);
            _services = [new Service(ConfigurationServiceId, new Characteristic(this, link, ConfigurationWriteId, OnRequestBytes), _replies), OtaService(link)];
            Device.Mtu = 23;
            _request.Clear();
        }
    }

    internal void Disconnect() => Drop(false);

    /// <summary>Ends the link; lost = true reports it to the app as an unexpected connection loss.</summary>
    internal void Drop(bool lost)
    {
        lock (_gate)
        {
            if (!Connected) return;
            _services = null;
            _link++;
        }

        if (lost) ((Adapter)CrossBluetoothLE.Radio.Adapter).RaiseConnectionLost(Device);
    }

    internal Service[] Services()
    {
        lock (_gate) return _services ?? throw new DeviceConnectionException($"{Device.Name} is not connected");
    }

    internal void EnsureLink(Characteristic characteristic)
    {
        if (!Connected || characteristic.Link != _link) throw new DeviceConnectionException($"{Device.Name} is not connected");
    }

    internal void Write(Characteristic characteristic, Action<byte[]> handler, byte[] data)
    {
        lock (_gate)
        {
            EnsureLink(characteristic);
            handler(data);
        }
    }

    /// <summary>Queues a notification, cut to the ATT payload size (MTU - 3); notifications are
    /// delivered one after another, a connection interval after the write that caused them, as the
    /// radio carries them only at the next connection event.</summary>
    private void Send(Characteristic characteristic, byte[] bytes)
    {
        var size = Device.Mtu - 3;
        _outbox = _outbox.ContinueWith(_ => Task.Delay(ConnectionIntervalMs), TaskScheduler.Default).Unwrap();
        for (var i = 0; i < bytes.Length; i += size)
        {
            var chunk = bytes[i..Math.Min(bytes.Length, i + size)];
            _outbox = _outbox.ContinueWith(_ =>
            {
                if (characteristic.Link == _link) characteristic.Raise(chunk);
            }, TaskScheduler.Default);
        }
    }

    // ---- frames -----------------------------------------------------------------------------

    private void OnRequestBytes(byte[] data)
    {
        // A request left half-written for a while is dropped rather than joined to the next one.
        if (DateTime.UtcNow - _requestAt > TimeSpan.FromSeconds(2)) _request.Clear();
        _requestAt = DateTime.UtcNow;
        _request.AddRange(data);
        while (_request.Count >= 6)
        {
            if (_request[0] != 0xDA || _request[1] != 0x2E)
            {
                _request.Clear();
                Send(_replies, Frame(0xFFF1, W16(PROTOCOLERR)));
                return;
            }

            var length = 7 + (_request[4] | _request[5] << 8);
            if (_request.Count < length) return;
            var frame = _request.GetRange(0, length).ToArray();
            _request.RemoveRange(0, length);
            Answer(frame);
        }
    }

    private void Answer(byte[] frame)
    {
        var command = (ushort)(frame[2] | frame[3] << 8);
        _requests.Add(command);
        _afterReply.Clear();
        ushort status = 0;
        byte[] data;
        var before = (EvseState, _sessionId, ChargingWatts);
        try
        {
            if (Crc8(frame.AsSpan(0, frame.Length - 1)) != frame[^1]) throw new Fail(WRONGCRC);
            if (!_commands.TryGetValue(command, out var handler)) throw new Fail(UNSUPPORTED);
            var reader = new Reader(frame[6..^1]);
            data = handler(reader);
            reader.End();
        }
        catch (Fail e)
        {
            status = e.Status;
            data = [];
            _afterReply.Clear();
        }

        Send(_replies, Frame((ushort)(command + 1), [..W16(status), ..data]));
        foreach (var notification in _afterReply) Send(_replies, notification);
        if ((EvseState, _sessionId, ChargingWatts) != before) StateReported?.Invoke(this);
    }

    private static byte[] Frame(ushort command, byte[] body)
    {
        byte[] frame = [0xDA, 0x2E, ..W16(command), ..W16(body.Length), ..body, 0];
        frame[^1] = Crc8(frame.AsSpan(0, frame.Length - 1));
        return frame;
    }

    /// <summary>CRC-8/MAXIM (reflected polynomial 0x8C, initial value 0).</summary>
    private static byte Crc8(ReadOnlySpan<byte> bytes)
    {
        byte crc = 0;
        foreach (var value in bytes)
        {
            var b = value;
            for (var i = 0; i < 8; i++)
            {
                var mix = (crc ^ b) & 1;
                crc >>= 1;
                if (mix != 0) crc ^= 0x8C;
                b >>= 1;
            }
        }

        return crc;
    }

    // ---- command handlers -------------------------------------------------------------------

    private byte[] SetParameters(Reader r)
    {
        var items = new List<(ushort Code, byte Type, byte[] Value)>();
        while (!r.AtEnd)
        {
            var code = r.U16();
            var type = r.U8();
            var value = type switch
            {
                Bool or U8 => r.Bytes(1),
                U16 => r.Bytes(2),
                U32 or I32 or F32 => r.Bytes(4),
                String8 => r.Bytes(r.U8()),
                _ => throw new Fail(INVALIDPARAM)
            };
            if (code is 6 or 7) throw new Fail(READONLY);
            if (_parameters.TryGetValue(code, out var old) && old.Type != type) throw new Fail(INVALIDPARAM);
            if (type == Bool && value[0] > 1 || code is 1 or 24 && value[0] > 2 || code == 14 && value[0] > 5) throw new Fail(INVALIDPARAM);
            items.Add((code, type, value));
        }

        foreach (var (code, type, value) in items) _parameters[code] = (type, value);
        _parameters[7] = (U32, W32(UnixNow));
        return [];
    }

    private byte[] GetParameters(Reader r)
    {
        var codes = new List<ushort>();
        while (!r.AtEnd) codes.Add(r.U16());
        // Codes the wallbox does not know are left out of the reply.
        return codes.Distinct().Where(_parameters.ContainsKey).SelectMany(Item).ToArray();
    }

    /// <summary>code, type, value; a String8 value goes with its length byte.</summary>
    private byte[] Item(ushort code)
    {
        var (type, value) = _parameters[code];
        return type == String8 ? [..W16(code), type, (byte)value.Length, ..value] : [..W16(code), type, ..value];
    }

    private byte[] SetClock(int unixSeconds, short utcOffsetMinutes, Reader r)
    {
        r.End();
        _clock = DateTimeOffset.FromUnixTimeSeconds(unixSeconds);
        _clockSetAt = DateTime.UtcNow;
        _utcOffsetMinutes = utcOffsetMinutes;
        return [];
    }

    private byte[] WifiState()
    {
        var ssid = Text(4);
        ushort state = !Flag(3) ? (ushort)1 : ssid == "" ? (ushort)3 : (ushort)6;   // stopped, idle, connected
        var up = state == 6;
        return [..W16(state), ..S8(up ? ssid : ""), ..S8(up ? WifiIp : ""), ..S8(up ? "255.255.255.0" : ""), ..S8(up ? "192.168.1.1" : ""), ..S8("")];
    }

    private byte[] StartWifiScan()
    {
        var networks = Neighbours.ToList();
        if (Text(4) is { Length: > 0 } ssid && networks.All(n => n.Ssid != ssid)) networks.Insert(0, (ssid, -45, 6));
        // One scan result notification (no status word) per network, then scan complete.
        foreach (var (name, rssi, channel) in networks) _afterReply.Add(Frame(0x1072, [..S8(name), (byte)rssi, channel]));
        _afterReply.Add(Frame(0x1073, W16(0)));
        return [];
    }

    /// <summary>Charge session queries are answered for the user of the last session only.</summary>
    private void CheckUser(string userId)
    {
        if (_sessionUser == null) throw new Fail(NOPENDINGCHARGE);
        if (userId != _sessionUser) throw new Fail(USRIDNOTACK);
    }

    private byte[] SessionData()
    {
        var seconds = _chargedSeconds + (_chargingSince is { } since ? (DateTime.UtcNow - since).TotalSeconds : 0);
        return [..W16(ChargingWatts), ..W32((uint)seconds), ..W32((uint)(Watts * seconds / 3600))];
    }

    private byte[] Unlock(Reader r)
    {
        var user = r.S8();
        r.End();
        if (user == "") throw new Fail(USRIDNOTACK);
        if (EvseState == Charging) throw new Fail(ONGOINGCHARGE);
        if (EvseState == Standby) throw new Fail(NOTLOCKEDYET);
        LastUnlockUser = user;
        // The vehicle waiting for authorisation starts charging, in a session the wallbox numbers itself.
        if (EvseState == EVConnectedWaitAuth)
        {
            OpenSession(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), user);
            Charge();
        }
        return [];
    }

    private byte[] SetDaySlots(Reader r)
    {
        var day = Day(r.U8());
        var slots = r.Bytes(r.Remaining);
        if (slots.Length > 12) throw new Fail(TOOMANYARGS);
        if (slots.Length % 4 != 0) throw new Fail(PROTOCOLERR);
        for (var i = 0; i < slots.Length; i += 4)
            if (slots[i] > 23 || slots[i + 1] > 59 || slots[i + 2] > 24 || slots[i + 3] > 59 || slots[i + 2] == 24 && slots[i + 3] != 0)
                throw new Fail(INVALIDPARAM);
        _daySlots[day] = slots;
        return [];
    }

    private byte[] SetModeConfig(Reader r, ushort getCommand)
    {
        var config = r.Bytes(_modeConfigs[getCommand].Length);
        r.End();
        if (Flag(23)) throw new Fail(UNSUPPORTEDMODE2);
        // Master and slave configurations start with the three phase line ids (0-3).
        if (getCommand is 0x1240 or 0x1260 && config.Take(3).Any(phase => phase > 3)) throw new Fail(INVALIDPARAM);
        _modeConfigs[getCommand] = config;
        return [];
    }

    private byte[] SupplyGridCurrent()
    {
        var charging = Enumerable.Range(0, 3).Select(i => EvseState == Charging && i < Phases ? ChargingMilliAmps : 0).ToArray();
        return [..Enumerable.Range(0, 3).SelectMany(i => W32(HouseLoadMilliAmps[i] + charging[i])), ..charging.SelectMany(c => W32(c))];
    }

    /// <summary>Resume charging session (the app's Play): starts a session, or resumes the paused one.</summary>
    private byte[] Resume(Reader r)
    {
        var (force, sessionId, user) = (r.U8() != 0, r.I64(), r.S8());
        r.End();
        if (EvseState == Charging) return [];
        if (EvseState is not (EVConnectedWaitAuth or EVConnectedAuthorized)) throw new Fail(NOPENDINGCHARGE);
        if (user == "") throw new Fail(USRIDNOTACK);
        if (EvseState == EVConnectedAuthorized && _sessionUser != null)
            CheckSession(force, sessionId, user);
        else
            OpenSession(sessionId, user);
        Charge();
        return [];
    }

    private void OpenSession(long sessionId, string user) =>
        (_sessionId, _sessionUser, _sessionStart, _chargedSeconds) = (sessionId, user, UnixNow, 0);

    private void Charge() => (EvseState, _suspReason, _chargingSince) = (Charging, 0, DateTime.UtcNow);

    /// <summary>Suspend charging session (the app's Stop): pauses the ongoing session.</summary>
    private byte[] Suspend(Reader r)
    {
        var (force, sessionId, user) = (r.U8() != 0, r.I64(), r.S8());
        r.End();
        if (EvseState != Charging) throw new Fail(NOPENDINGCHARGE);
        CheckSession(force, sessionId, user);
        _chargedSeconds += (DateTime.UtcNow - _chargingSince.GetValueOrDefault(DateTime.UtcNow)).TotalSeconds;
        (EvseState, _suspReason, _chargingSince) = (EVConnectedAuthorized, SuspendedByUser, null);
        return [];
    }

    private void CheckSession(bool force, long sessionId, string user)
    {
        if (force) return;
        if (user != _sessionUser) throw new Fail(USRIDNOTACK);
        if (sessionId != 0 && sessionId != _sessionId) throw new Fail(SESSIONIDNOACK);
    }

    /// <summary>DeviceId, Type, Function, State, Ip, Gateway, Mask, Dns1, Dns2, Additional, Error. The site's
    /// router is wired to the internet port (lan3), which takes its address by DHCP unless a network
    /// scenario sets it static, and a 4G stick is plugged in (usb0).</summary>
    private byte[] NetworkDevice(string id)
    {
        var wifi = Flag(3) && Text(4) != "";
        var lanIp = Regex.Match(Text(25), @"lan3 static (\d+\.\d+\.\d+\.\d+)").Groups[1].Value;
        string[] fields = id switch
        {
            "wlan0" when wifi => [id, "wifi", "wan", "up", WifiIp, "192.168.1.1", "255.255.255.0", "192.168.1.1", "8.8.8.8", Text(4), ""],
            "lan3" when lanIp != "" => [id, "ethernet", "lan", "up", lanIp, "", "255.255.255.0", "", "", "static", ""],
            "lan3" => [id, "ethernet", "wan", "up", WiredIp, "192.168.1.1", "255.255.255.0", "192.168.1.1", "8.8.8.8", "dhcp", ""],
            "wlan0" => [id, "wifi", "wan", "down", "", "", "", "", "", "", ""],
            "lan1" or "lan2" => [id, "ethernet", "lan", "down", "", "", "", "", "", "", ""],
            "usb0" => [id, "usb", "wan", "up", MobileIp, "10.64.0.1", "255.255.255.0", "10.64.0.1", "8.8.8.8", "4g", ""],
            "br0" => [id, "bridge", "lan", "down", "", "", "", "", "", "lan1+lan2", ""],
            _ => throw new Fail(INVALIDPARAM)
        };
        return fields.SelectMany(S8).ToArray();
    }

    private byte[] SetDoubleThingsboardToken(Reader r)
    {
        var (primary, secondary) = (r.S8(), r.S8());
        r.End();
        _parameters[8] = (String8, Encoding.UTF8.GetBytes(primary));
        SecondaryThingsboardToken = secondary;
        return [];
    }

    // ---- helpers ----------------------------------------------------------------------------

    private uint UnixNow => (uint)(_clock + (DateTime.UtcNow - _clockSetAt)).ToUnixTimeSeconds();

    private int Phases => Flag(6) ? 3 : 1;

    /// <summary>The car draws 16 A a phase, capped at the maximum charging current written (parameter 29, in A).</summary>
    private int ChargingMilliAmps => Math.Min(CarCurrentMilliAmps, (int)(uint)GetParameter(29) * 1000);

    /// <summary>The power of the car's charge, in W, whether it charges now or not.</summary>
    private int Watts => Phases * Volts * ChargingMilliAmps / 1000;

    private string WifiIp => $"192.168.1.{20 + Device.Id.ToByteArray()[0] % 200}";

    private string WiredIp => $"192.168.1.{220 + Device.Id.ToByteArray()[1] % 30}";

    private string MobileIp => $"10.64.0.{2 + Device.Id.ToByteArray()[2] % 250}";

    private bool Flag(ushort code) => _parameters.TryGetValue(code, out var p) && p.Type == Bool && p.Value[0] != 0;

    private string Text(ushort code) => _parameters.TryGetValue(code, out var p) && p.Type == String8 ? Encoding.UTF8.GetString(p.Value) : "";

    private static int Day(byte day) => day <= 6 ? day : throw new Fail(INVALIDPARAM);

    private static byte[] W16(int value) => [(byte)value, (byte)(value >> 8)];

    private static byte[] W32(long value) => [(byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24)];

    private static byte[] S8(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        return [(byte)bytes.Length, ..bytes];
    }

    private static Guid Uuid(int prefix) => new($"{prefix:x4}0000-e814-4b55-bbca-2c58013d29f8");

    /// <summary>A command refused with a status word.</summary>
    private sealed class Fail(ushort status) : Exception
    {
        public ushort Status { get; } = status;
    }

    /// <summary>Reads a request payload; running past its end is a protocol error.</summary>
    private sealed class Reader(byte[] bytes)
    {
        private int _position;

        public int Remaining => bytes.Length - _position;

        public bool AtEnd => Remaining == 0;

        public byte[] Bytes(int count)
        {
            if (count > Remaining) throw new Fail(PROTOCOLERR);
            _position += count;
            return bytes[(_position - count).._position];
        }

        public byte U8() => Bytes(1)[0];

        public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Bytes(2));

        public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Bytes(4));

        public long I64() => BinaryPrimitives.ReadInt64LittleEndian(Bytes(8));

        public string S8() => Encoding.UTF8.GetString(Bytes(U8()));

        public void End()
        {
            if (!AtEnd) throw new Fail(PROTOCOLERR);
        }
    }
}
