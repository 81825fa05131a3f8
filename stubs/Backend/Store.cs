// Stand-in for the product's backend web API (not served here): the in-memory state behind the v3 endpoints,
// seeded from seed.json, and the builders that turn it into the contract shapes the app reads. Entities are
// JsonObjects in the wire shape; properties starting with "_" are internal (relations) and never sent.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static Backend.J;

namespace Backend;

public sealed class Store
{
    public const string Bucket = "Bucket";

    public readonly Dictionary<string, JsonObject> Users = new(Ci), Networks = new(Ci), Evses = new(Ci), Rfids = new(Ci), Vehicles = new(Ci), Maintenances = new(Ci);
    /// <summary>{networkUid, email, role (0 admin, 1 base member), evses: [serial…]}.</summary>
    public readonly List<JsonObject> Members = new();
    /// <summary>Finished charge sessions: {serialNumber, socketSerialNumber, sessionId, start, end (Unix ms), energyWh, email, rfidSerialNumber, sessionType}.</summary>
    public readonly List<JsonObject> Sessions = new();
    public readonly Dictionary<string, byte[]> FirmwareBytes = new(Ci);
    public JsonArray DeviceProfiles, Countries, TimeZones, Cpos, Firmware;
    public JsonObject AppConfiguration, OtaConfiguration, Settings;

    public static Store Load(string json)
    {
        var seed = JsonNode.Parse(json)!.AsObject();
        JsonArray Part(string k) => seed[k] as JsonArray ?? new JsonArray();
        var s = new Store
        {
            DeviceProfiles = Part("deviceProfiles"), Countries = Part("countries"), TimeZones = Part("timeZones"), Cpos = Part("cpos"), Firmware = Part("firmware"),
            AppConfiguration = seed["appConfiguration"] as JsonObject ?? new JsonObject(),
            OtaConfiguration = seed["otaConfiguration"] as JsonObject ?? new JsonObject(),
            Settings = seed["settings"] as JsonObject ?? new JsonObject()
        };
        var now = Now;

        // A command-compatibility entry named "*" stands for every device profile that has none of its own.
        var compat = Arr(s.OtaConfiguration, "commandCompatibilities");
        if (compat.OfType<JsonObject>().FirstOrDefault(c => c.S("deviceProfileName") == "*") is { } any)
        {
            compat.Remove(any);
            foreach (var p in s.DeviceProfiles.OfType<JsonObject>().Where(p => !compat.OfType<JsonObject>().Any(c => Eq(c.S("deviceProfileName"), p.S("name")))))
            {
                var copy = any.DeepClone().AsObject();
                copy["deviceProfileName"] = p.S("name");
                compat.Add(copy);
            }
        }

        foreach (var f in s.Firmware.OfType<JsonObject>())
        {
            var bytes = FirmwareImage(f.S("id"), (int)f.L("size"));
            f["size"] = bytes.Length;
            f["checksum"] = Convert.ToHexStringLower(SHA256.HashData(bytes));
            s.FirmwareBytes[f.S("id")] = bytes;
        }
        foreach (var u in Part("users")) s.AddUser(u.S("email"), u);
        foreach (var n in Part("networks")) s.Networks[n.S("uid")] = Merge(s.NewNetwork(), n);
        foreach (var m in Part("members")) s.Members.Add(m.DeepClone().AsObject());
        foreach (var e in Part("evses"))
        {
            var evse = Merge(s.AddEvse(e.S("serialNumber")), e);
            // A socket seeded with a vehicle plugged in gets the session id the wallbox would have given it.
            foreach (var socket in evse.A("sockets").OfType<JsonObject>().Where(x => x.L("lastStatus") > 1 && x.L("lastSessionId") == 0))
                socket["lastSessionId"] = Ms(now);
            evse["lastStatus"] = Primary(evse).L("lastStatus");
            if (s.PackageById(evse.S("_assignedStm")) is { } stm) evse["assignedFirmwarePackage"] = PackageInfo(stm);
            if (s.PackageById(evse.S("_assignedEsp")) is { } esp) evse["assignedSoftwarePackage"] = PackageInfo(esp);
        }
        foreach (var r in Part("rfids")) s.Rfids[r.S("serialNumber")] = r.DeepClone().AsObject();
        foreach (var x in Part("sessions"))
        {
            var start = now.AddMinutes(-x.D("startMinutesAgo"));
            s.Sessions.Add(new JsonObject
            {
                ["serialNumber"] = x.S("serialNumber"), ["socketSerialNumber"] = x.S("serialNumber"), ["sessionId"] = Ms(start), ["start"] = Ms(start),
                ["end"] = Ms(start.AddMinutes(x.D("durationMinutes"))), ["energyWh"] = x.L("energyWh"), ["email"] = x.S("email"),
                ["rfidSerialNumber"] = x.S("rfidSerialNumber"), ["sessionType"] = x.L("sessionType")
            });
        }
        return s;
    }

    // Deterministic content standing in for a firmware image; its SHA-256 is published as the checksum.
    static byte[] FirmwareImage(string id, int size)
    {
        var bytes = new List<byte>();
        for (var block = 0; bytes.Count < Math.Max(size, 1); block++) bytes.AddRange(SHA256.HashData(Encoding.UTF8.GetBytes($"{id}:{block}")));
        return bytes.Take(Math.Max(size, 1)).ToArray();
    }

    static string StableId(string key) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key))).ToString();
    static string Token(string key) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..20];

    public JsonObject AddUser(string email, JsonNode fields, IDictionary<string, string> rename = null, params string[] skip)
    {
        var u = new JsonObject
        {
            ["id"] = StableId("user:" + email), ["email"] = email, ["identityId"] = StableId("identity:" + email), ["name"] = null, ["surname"] = null,
            ["address"] = null, ["cap"] = null, ["city"] = null, ["province"] = null, ["telefono"] = null, ["updated"] = Iso(DateTime.UtcNow),
            ["language"] = "en-US", ["country"] = null, ["superAdmin"] = false, ["isDebuggable"] = false, ["privacyAccepted"] = true,
            ["marketingAccepted"] = false, ["appName"] = 0, ["userType"] = 0, ["vatNumber"] = null
        };
        Merge(u, fields, rename, skip.Append("email").ToArray());
        return Users[email] = u;
    }

    public JsonObject NewNetwork() => new()
    {
        ["id"] = Guid.NewGuid().ToString(), ["uid"] = Guid.NewGuid().ToString(), ["name"] = null, ["description"] = null, ["address"] = null,
        ["city"] = null, ["zipCode"] = null, ["country"] = null, ["networkType"] = 0, ["gridIsThreePhase"] = false, ["supplyMaxPower"] = 0,
        ["chargersMaxPower"] = 0, ["isPhotovoltaic"] = false, ["isPhotovoltaicThreePhase"] = false, ["isAccumulation"] = false,
        ["accumulationMaxPower"] = 0, ["photovoltaicPeakPower"] = 0, ["arera"] = false, ["updated"] = Iso(DateTime.UtcNow), ["isDeleted"] = false,
        ["slaveNumber"] = 0, ["timeZone"] = Settings.S("defaultTimeZone"), ["ecoModeType"] = 0, ["ecoModeEnabled"] = false,
        ["ecoSchedule"] = new JsonArray(), ["smartTariffEnabled"] = false, ["selfConsumptionEnabledOutOfTimeSlot"] = false, ["energyCostMulByThousand"] = 0
    };

    /// <summary>A registered charger: its profile is read from the serial (chars 2-5); multi-socket profiles get one socket per "_sockets".</summary>
    public JsonObject AddEvse(string sn)
    {
        var profile = ProfileOf(sn);
        var count = Math.Max(1, (int)profile.L("_sockets"));
        bool three = profile.B("_threePhase");
        var now = Now;
        var sockets = new JsonArray();
        for (var i = 0; i < count; i++)
        {
            var ssn = count == 1 ? sn : $"{sn}-{i + 1}";
            sockets.Add(new JsonObject
            {
                ["id"] = StableId("socket:" + ssn), ["serialNumber"] = ssn, ["deviceToken"] = Token("token:" + ssn), ["evseIsThreePhase"] = three,
                ["lastEnergy"] = 0, ["ocppId"] = null, ["lastTime"] = "00:00:00", ["lastPower"] = 0, ["lastUId"] = null,
                ["lastSessionIdDateTime"] = Iso(now), ["lastSessionId"] = 0, ["lastStatus"] = 1, ["operationMode"] = 0,
                ["lastChargingCurrentInstantL1"] = 0, ["lastChargingCurrentInstantL2"] = 0, ["lastChargingCurrentInstantL3"] = 0,
                ["lastEVSESuspensionReason"] = 0, ["lastEVSESystemError"] = 0, ["ecoChargeManuallyPaused"] = 0, ["isPrimary"] = i == 0
            });
        }
        return Evses[sn] = new JsonObject
        {
            ["id"] = StableId("evse:" + sn), ["serialNumber"] = sn, ["deviceProfile"] = profile?.S("name") ?? (sn.Length >= 6 ? sn.Substring(2, 4) : null),
            ["deviceProfileId"] = profile?.S("id"), ["evseName"] = sn, ["autostart"] = false, ["photovoltaic"] = false, ["supplyGrid3F"] = three,
            ["supplyGridMaxPower"] = 0, ["softwareVersion"] = null, ["firmwareVersion"] = null, ["assignedFirmwarePackage"] = null,
            ["assignedSoftwarePackage"] = null, ["sccLimit"] = 32000, ["evseIsThreePhase"] = three, ["updated"] = Iso(now), ["schedules"] = new JsonArray(),
            ["wifiEnabled"] = false, ["wifiSSID"] = null, ["scheduling"] = false, ["isOcppMode"] = false, ["ocppServer"] = null,
            ["canBeAutomaticallyUpdate"] = true, ["lastStatus"] = 1, ["operationMode"] = 0, ["isMode2On"] = false, ["slaveId"] = 0,
            ["active"] = Settings.B("newEvsesActive"), ["acPhaseLineId1"] = 0, ["acPhaseLineId2"] = 0, ["acPhaseLineId3"] = 0,
            ["gridMaxCurrentL1"] = 0, ["gridMaxCurrentL2"] = 0, ["gridMaxCurrentL3"] = 0, ["warrantyExpiration"] = Iso(now.Date.AddYears(2)),
            ["lastTime"] = "00:00:00", ["lastSupplyGridInstantCurrentL1"] = 0, ["lastSupplyGridInstantCurrentL2"] = 0,
            ["lastSupplyGridInstantCurrentL3"] = 0, ["ecoModeEnabled"] = false, ["threePhaseAutoSwitchOn"] = false, ["dryContact"] = 0,
            ["supplyGridCurrentExtendedRangeSensorOn"] = false, ["isDynamicLoadManagementOn"] = false, ["localMasterStaticAvailablePower"] = null,
            ["connectivityTypeForScenario"] = 0, ["evseTypology"] = count > 1 ? 1 : 0, ["sockets"] = sockets, ["arera"] = false, ["dpm"] = false
        };
    }

    public JsonObject Profile(string name) => DeviceProfiles.OfType<JsonObject>().FirstOrDefault(p => Eq(p.S("name"), name));
    public JsonObject ProfileOf(string sn) => Profile(sn.Length >= 6 ? sn.Substring(2, 4) : null);
    public JsonObject Cpo(string name) => Cpos.OfType<JsonObject>().FirstOrDefault(c => Eq(c.S("name"), name));
    public JsonObject NetworkOf(JsonObject evse) => evse?.S("_network") is { } uid && Networks.TryGetValue(uid, out var n) ? n : null;
    public JsonObject Member(string uid, string email) => Members.FirstOrDefault(m => Eq(m.S("networkUid"), uid) && Eq(m.S("email"), email));
    public bool IsAdmin(string uid, string email) => Member(uid, email) is { } m && m.L("role") == 0;
    public int Admins(string uid) => Members.Count(m => Eq(m.S("networkUid"), uid) && m.L("role") == 0);
    public IEnumerable<JsonObject> EvsesIn(string uid) => Evses.Values.Where(e => Eq(e.S("_network"), uid));
    public static JsonObject Primary(JsonObject evse) => evse.A("sockets").OfType<JsonObject>().FirstOrDefault(s => s.B("isPrimary"));

    /// <summary>Chargers a user sees: all of the networks they administer, the ones assigned to them as base member, and the ones linked to them.</summary>
    public IEnumerable<JsonObject> VisibleEvses(string email) => Evses.Values.Where(e =>
        NetworkOf(e) is { } n && (Member(n.S("uid"), email) is { } m && (m.L("role") == 0 || m.Strs("evses").Contains(e.S("serialNumber"), Ci))
                                  || (Users.GetValueOrDefault(email)?.Strs("_evses").Contains(e.S("serialNumber"), Ci) ?? false)));

    public (JsonObject evse, JsonObject socket) FindSocket(string serial)
    {
        foreach (var e in Evses.Values)
            foreach (var s in e.A("sockets").OfType<JsonObject>())
                if (Eq(s.S("serialNumber"), serial)) return (e, s);
        return (null, null);
    }

    /// <summary>Takes a charger out of its network: off member lists, RFID cards and user links too.</summary>
    public void Detach(JsonObject evse)
    {
        var sn = evse.S("serialNumber");
        var uid = evse.S("_network");
        evse.Remove("_network");
        foreach (var m in Members.Where(m => Eq(m.S("networkUid"), uid))) RemoveStr(Arr(m, "evses"), sn);
        foreach (var r in Rfids.Values.Where(r => Eq(r.S("_network"), uid))) RemoveStr(Arr(r, "_evses"), sn);
        foreach (var u in Users.Values) RemoveStr(Arr(u, "_evses"), sn);
    }

    public JsonObject EvseWithNetwork(JsonObject evse, string email)
    {
        var o = Out(evse);
        var n = NetworkOf(evse);
        o["network"] = n == null ? null : Out(n);
        o["isNetworkAdmin"] = n != null && IsAdmin(n.S("uid"), email);
        return o;
    }

    public JsonObject MemberOut(JsonObject m)
    {
        var o = Users.TryGetValue(m.S("email"), out var u) ? Out(u) : new JsonObject { ["email"] = m.S("email") };
        o["role"] = m.L("role");
        return o;
    }

    public JsonArray Tokens(JsonObject evse) =>
        evse.A("sockets").OfType<JsonObject>().Select(s => (JsonNode)new JsonObject { ["token"] = s.S("deviceToken"), ["serialNumber"] = s.S("serialNumber") }).ToJsonArray();

    /// <summary>Charging power in W from the current limit (mA, as the app keeps it) and the phases.</summary>
    public static long Power(JsonObject evse) => (evse.L("sccLimit") > 0 ? evse.L("sccLimit") : 16000) * 230 / 1000 * (evse.B("evseIsThreePhase") ? 3 : 1);

    // ---- recharge sessions

    public JsonObject Transaction(JsonObject s, string requester)
    {
        Evses.TryGetValue(s.S("serialNumber") ?? "", out var e);
        var n = NetworkOf(e);
        var u = Users.GetValueOrDefault(s.S("email") ?? "");
        var rfid = Rfids.GetValueOrDefault(s.S("rfidSerialNumber") ?? "");
        DateTime start = FromMs(s.L("start")), end = FromMs(s.L("end"));
        var energy = s.L("energyWh");
        var hours = (end - start).TotalHours;
        var admin = n != null && IsAdmin(n.S("uid"), requester);
        return new JsonObject
        {
            ["userOwnsWb"] = admin, ["evseName"] = e?.S("evseName"), ["serialNumber"] = s.S("serialNumber"), ["sessionId"] = s.L("sessionId"),
            ["sessionEnd"] = s.L("end"), ["totEnergy"] = energy, ["averagePow"] = hours > 0 ? (long)(energy / hours) : 0, ["chargeTime"] = Span(end - start),
            ["isAdmin"] = admin, ["evseId"] = e?.S("id"), ["user"] = u != null ? $"{u.S("name")} {u.S("surname")}".Trim() : rfid?.S("name"),
            ["email"] = s.S("email"), ["uid"] = n?.S("uid"),
            ["authenticationStatus"] = s.S("email") == null && s.S("rfidSerialNumber") == null ? 0 : Eq(s.S("email"), requester) ? 1 : 2,
            ["sessionType"] = s.L("sessionType"), ["networkName"] = n?.S("name"), ["rfidSerialNumber"] = s.S("rfidSerialNumber"),
            ["startDate"] = Iso(start), ["endDate"] = Iso(end), ["evseInfoBoxEvseNameVisible"] = false, ["telemetryDate"] = Iso(end),
            // The app shows this divided by 1,000,000: Wh times the price per kWh times 1000.
            ["computedEnergyCostMulByThousand"] = energy * (n?.L("energyCostMulByThousand") ?? 0),
            ["smartTariffSession"] = new JsonObject { ["state"] = 0, ["sessionCompleted"] = true, ["smartTariffEurCost"] = null, ["possibleStandardEurCost"] = null, ["savingPercentage"] = null }
        };
    }

    /// <summary>The telemetry points of one session, one every 10 minutes, at its average power.</summary>
    public JsonArray SessionDetails(JsonObject s)
    {
        Evses.TryGetValue(s.S("serialNumber") ?? "", out var e);
        bool three = e?.B("evseIsThreePhase") ?? false;
        DateTime start = FromMs(s.L("start")), end = FromMs(s.L("end"));
        var total = (end - start).TotalMinutes;
        var power = total > 0 ? s.L("energyWh") * 60.0 / total : 0;
        var amps = (long)(power / 230 / (three ? 3 : 1));
        var list = new JsonArray();
        for (var t = 0.0; t <= total; t += 10)
            list.Add(new JsonObject
            {
                ["startTime"] = Iso(start.AddMinutes(t)), ["sessionId"] = s.L("sessionId"), ["chargeTime"] = Span(TimeSpan.FromMinutes(t)),
                ["chargeEnergy"] = total > 0 ? (long)(s.L("energyWh") * t / total) : 0, ["evseIsThreePhase"] = three, ["instantChargePower"] = (long)power,
                ["userId"] = Users.GetValueOrDefault(s.S("email") ?? "")?.S("identityId"), ["lastChargingCurrentInstantL1"] = amps,
                ["lastChargingCurrentInstantL2"] = three ? amps : 0, ["lastChargingCurrentInstantL3"] = three ? amps : 0
            });
        return list;
    }

    /// <summary>What a wallbox reports: its primary socket's EVSE state, the session it runs (the user's
    /// identity id and the session id the wallbox gave it) and the power it charges at (W), and the firmware it runs.</summary>
    public void Report(string serialNumber, long status, string userId, long sessionId, long watts, string espVersion, string stmVersion)
    {
        lock (this)
        {
            if (!Evses.TryGetValue(serialNumber, out var evse)) return;
            var socket = Primary(evse);
            Meter(socket);
            var charging = status is 3 or 5;
            if (charging && socket["_session"] == null && userId != null)
            {
                socket["_session"] = new JsonObject { ["start"] = Ms(Now), ["email"] = Users.Values.FirstOrDefault(u => Eq(u.S("identityId"), userId) || Eq(u.S("id"), userId))?.S("email") };
                socket["lastSessionId"] = sessionId;
                socket["lastSessionIdDateTime"] = Iso(Now);
            }
            else if (!charging && socket["_session"] != null) EndSession(evse, socket);
            socket["lastStatus"] = status;
            socket["lastPower"] = watts;
            evse["lastStatus"] = status;
            evse["softwareVersion"] = espVersion;
            evse["firmwareVersion"] = stmVersion;
        }
    }

    /// <summary>Ends the socket's running session and records it.</summary>
    public void EndSession(JsonObject evse, JsonObject socket)
    {
        var session = (JsonObject)socket["_session"];
        var now = Now;
        var energy = (long)Delivered(socket, now);
        Sessions.Add(new JsonObject
        {
            ["serialNumber"] = evse.S("serialNumber"), ["socketSerialNumber"] = socket.S("serialNumber"), ["sessionId"] = socket.L("lastSessionId"),
            ["start"] = session.L("start"), ["end"] = Ms(now),
            ["energyWh"] = energy, ["email"] = session.S("email"), ["rfidSerialNumber"] = null, ["sessionType"] = 4
        });
        socket.Remove("_session");
        socket["lastStatus"] = 1;
        socket["lastPower"] = 0;
        socket["lastEnergy"] = energy;
    }

    /// <summary>The energy (Wh) the socket's running session has delivered by now: what was metered up to
    /// its last change of power or state, and the power charged at since (none while paused).</summary>
    public static double Delivered(JsonObject socket, DateTime now)
    {
        var session = (JsonObject)socket["_session"];
        var since = FromMs(session.Has("_meteredAt") ? session.L("_meteredAt") : session.L("start"));
        return session.D("_meteredWh") + ChargingPower(socket) * (now - since).TotalHours;
    }

    /// <summary>The power (W) the socket charges at now: the reported one while charging, else none.</summary>
    static long ChargingPower(JsonObject socket) => socket.L("lastStatus") == 3 ? socket.L("lastPower") : 0;

    /// <summary>Meters the socket's running session up to now; called before its power or state changes.</summary>
    public static void Meter(JsonObject socket)
    {
        if (socket["_session"] is not JsonObject session) return;
        var now = Now;
        session["_meteredWh"] = Delivered(socket, now);
        session["_meteredAt"] = Ms(now);
    }

    // ---- live socket state

    public JsonObject RemoteInfo(JsonObject evse, JsonObject socket, bool eco, bool next)
    {
        var status = socket.L("lastStatus");
        var session = socket["_session"] as JsonObject;
        bool three = evse.B("evseIsThreePhase");
        var now = Now;
        JsonObject charge = null;
        if (session != null)
        {
            var start = FromMs(session.L("start"));
            var power = ChargingPower(socket);
            var amps = power / 230 / (three ? 3 : 1);
            var u = Users.GetValueOrDefault(session.S("email") ?? "");
            charge = new JsonObject
            {
                ["deliveredEnergyAsWattHour"] = (long)Delivered(socket, now), ["instantPowerAsWatt"] = power, ["startTime"] = Iso(start),
                ["chargeTime"] = Span(now - start),
                ["user"] = new JsonObject { ["userId"] = u?.S("identityId"), ["userEmail"] = session.S("email"), ["userName"] = u?.S("name"), ["userSurname"] = u?.S("surname"), ["rfidName"] = null, ["rfidSerialNumber"] = null },
                ["currentlyChargingInThreePhase"] = three && power > 0, ["sessionId"] = socket.L("lastSessionId"),
                ["lastChargingCurrentInstantL1"] = amps, ["lastChargingCurrentInstantL2"] = three ? amps : 0, ["lastChargingCurrentInstantL3"] = three ? amps : 0
            };
        }
        JsonObject battery = null;
        if (eco && socket["_smartTariff"] is JsonObject tariff)
        {
            var initial = tariff.D("initialChargePercentage");
            var kwh = Vehicles.Values.FirstOrDefault(v => Eq(v.S("_owner"), session?.S("email")))?["attributes"].D("kwh") ?? 0;
            var current = kwh > 0 && charge != null ? Math.Min(100, initial + charge.D("deliveredEnergyAsWattHour") / 10 / kwh) : initial;
            battery = new JsonObject { ["initialBatteryPercentage"] = initial, ["currentBatteryPercentage"] = Math.Round(current, 1) };
        }
        return new JsonObject
        {
            ["active"] = evse.B("active"), ["evseState"] = status, ["evseSuspensionReason"] = socket.L("lastEVSESuspensionReason"),
            ["evseSystemError"] = socket.L("lastEVSESystemError"), ["chargeSession"] = charge, ["smartTariffBatteryInfo"] = battery,
            ["nextScheduleInfo"] = next ? NextSchedule(NetworkOf(evse)) : null, ["evseIsThreePhase"] = three,
            ["isPaused"] = session != null && status != 3, ["isScheduledPaused"] = status == 100, ["isSmartTariffPaused"] = status == 101
        };
    }

    /// <summary>The eco time slot in force now, or the next one, in the network's time zone.</summary>
    static JsonObject NextSchedule(JsonObject network)
    {
        var slots = network?.A("ecoSchedule").OfType<JsonObject>().ToList();
        if (slots == null || slots.Count == 0) return null;
        TimeZoneInfo zone;
        try { zone = TimeZoneInfo.FindSystemTimeZoneById(network.S("timeZone") ?? "UTC"); }
        catch (Exception) { zone = TimeZoneInfo.Utc; }
        var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone);
        for (var d = 0; d < 8; d++)
            foreach (var slot in slots.Where(x => x.L("day") == (long)local.AddDays(d).DayOfWeek).OrderBy(x => x.S("start")))
            {
                TimeSpan.TryParse(slot.S("start"), out var start);
                TimeSpan.TryParse(slot.S("end"), out var end);
                var inSlot = d == 0 && local.TimeOfDay >= start && local.TimeOfDay < end;
                if (d > 0 || inSlot || local.TimeOfDay < start)
                    return new JsonObject { ["isInSlot"] = inSlot, ["schedule"] = slot.DeepClone(), ["timezone"] = network.S("timeZone") };
            }
        return null;
    }

    /// <summary>Which remote commands the socket accepts now (checkMode BLE does not need the charger online).</summary>
    public JsonObject Authorizations(JsonObject evse, JsonObject socket, string checkMode)
    {
        var n = NetworkOf(evse);
        bool ocpp = evse.B("isOcppMode"), reachable = Eq(checkMode, "BLE") || evse.B("active");
        var status = socket.L("lastStatus");
        var session = socket["_session"] != null;
        // StartCharge needs a vehicle plugged in and waiting; PlayCharge resumes a paused session.
        var command = !reachable || ocpp ? 0 : status == 3 ? 2 : session ? 3 : status is 2 or 5 or 6 or 7 ? 1 : 0;
        var ecoType = n?.L("ecoModeType") ?? 0;
        var modality = evse.L("_modality");
        JsonObject Eco(long type, bool activated)
        {
            long? reason = ocpp ? 0 : !reachable ? 12 : ecoType != type ? 14 : activated ? 23 : null;
            return new JsonObject { ["canActivate"] = reason == null, ["activated"] = activated, ["commandPreventingReason"] = reason, ["smartTariffBatteryStatus"] = type == 3 ? 0 : null };
        }
        return new JsonObject
        {
            ["availableChargeCommand"] = command,
            ["ecoCommands"] = new JsonObject
            {
                ["isSupported"] = !ocpp, ["selfConsumption"] = Eco(1, evse.B("ecoModeEnabled") && modality == 2),
                ["scheduledCharging"] = Eco(2, evse.B("ecoModeEnabled") && modality == 3), ["smartTariff"] = Eco(3, evse.B("ecoModeEnabled") && (n?.B("smartTariffEnabled") ?? false))
            },
            ["deviceStartConfigurationCommands"] = new JsonObject { ["canSetScheduledStart"] = reachable && !ocpp, ["canSetAutostart"] = reachable && !ocpp },
            ["canChangeSccLimit"] = reachable && !ocpp
        };
    }

    // ---- firmware (FIRMWARE = STM, SOFTWARE = ESP32)

    public JsonObject Package(string profile, string type, string version) => Firmware.OfType<JsonObject>().FirstOrDefault(f =>
        Eq(f.S("deviceProfile"), profile) && Eq(f.S("type"), type) && f.S("version") == version && (!f.Has("enabled") || f.B("enabled")));

    JsonObject PackageById(string id) => Firmware.OfType<JsonObject>().FirstOrDefault(f => f.S("id") == id);

    JsonObject OtaDetail(JsonObject f) => f == null ? null : new JsonObject
    {
        ["type"] = f.S("type"), ["title"] = f.S("title"), ["version"] = f.S("version"), ["tag"] = f.S("tag"),
        ["id"] = new JsonObject { ["entityType"] = "OTA_PACKAGE", ["id"] = f.S("id") },
        ["deviceProfileId"] = new JsonObject { ["entityType"] = "DEVICE_PROFILE", ["id"] = Profile(f.S("deviceProfile"))?.S("id") },
        ["dataSize"] = f.L("size"), ["checksum"] = f.S("checksum"), ["checksumAlgorithm"] = "SHA256"
    };

    public static JsonObject PackageInfo(JsonObject f) => new()
    {
        ["sizeInBytes"] = f.L("size"), ["tag"] = f.S("tag"), ["title"] = f.S("title"), ["version"] = f.S("version"), ["checksum"] = f.S("checksum"), ["checksumAlgorithm"] = "SHA256"
    };

    JsonObject Ota(string profile, JsonObject stm, JsonObject esp) => stm == null && esp == null ? null : new JsonObject
    {
        ["deviceProfileId"] = Profile(profile)?.S("id"), ["deviceProfileName"] = profile, ["stm"] = OtaDetail(stm), ["esp"] = OtaDetail(esp)
    };

    /// <summary>An OtaContract for an {deviceProfile, versionStm, versionEsp} entry of the OTA configuration or of a CPO.</summary>
    public JsonObject Ota(JsonObject lite) => lite == null ? null :
        Ota(lite.S("deviceProfile"), Package(lite.S("deviceProfile"), "FIRMWARE", lite.S("versionStm")), Package(lite.S("deviceProfile"), "SOFTWARE", lite.S("versionEsp")));

    public JsonObject AssignedOta(JsonObject evse) => Ota(evse.S("deviceProfile"), PackageById(evse.S("_assignedStm")), PackageById(evse.S("_assignedEsp")));

    /// <summary>The versions a profile should run: its CPO's when the charger has one that lists the profile, else the OTA configuration's.</summary>
    public JsonObject DefaultVersions(string profile, JsonObject evse = null)
    {
        bool ForProfile(JsonNode o) => Eq(o.S("deviceProfile"), profile);
        return (Cpo(evse?.S("_cpo"))?.A("otas").FirstOrDefault(ForProfile) ?? OtaConfiguration.A("otas").FirstOrDefault(ForProfile)) as JsonObject;
    }
}
