// Stand-in for the product's backend web API (not served here): the v3 endpoints that the app's API resources
// (004 src/Resources) call, answered from the in-memory Store in the {data, message, errors} envelope. Every
// endpoint needs a bearer access token from the identity stand-in, except isOnline, register and countries.
using System.Text.Json.Nodes;
using static Backend.J;

namespace Backend;

static class Api
{
    // errors[].code values (ServiceResponseErrorStatus). The app also checks names that 003 does not declare:
    // ObjectNotExist = NoUserFound (4), UserAlreadyInNetwork = UserIsAlreadyInNetwork (28), BucketUnprocessableEntity =
    // DeviceIsInBucketNetwork (34), WbNotFound = NoWallBoxFound (2), FwOtaNotFoundOrNotEnabled = NoPrilalinOtasFound (52),
    // FwFirmwareNotFoundOrNotEnabled = NoFirmwarePackageFound (54), FwSoftwareNotFoundOrNotEnabled = NoSoftwarePackageFound (55),
    // NotFoundDeviceProfile = NoDeviceProfileFound (39), and two with no counterpart: EvseNotFilledErr = 83, DeviceNotPairableErr = 84.
    const int NoNetworkFound = 1, NoWallBoxFound = 2, NoRfidFound = 3, NoUserFound = 4, NoWallBoxInNetworkFound = 20, WallBoxInMoreThanOneNetwork = 21,
        CantDeleteLastAdminFromNetwork = 22, NetworkHasWallboxes = 23, CannotAddBaseUserWithoutAtLeastOneWallbox = 26, NetworkIsInMaintenance = 27,
        UserIsAlreadyInNetwork = 28, UserIsNotAMemberOfTheNetwork = 30, NoUserChargeTransactionsFound = 31, DeviceIsInBucketNetwork = 34,
        NoCountryFound = 37, NoCountriesFound = 38, NoDeviceProfileFound = 39, NoNetworkInMaintenanceFound = 40, NoWallBoxInMaintenanceFound = 42,
        CannotPutWallBoxInMaintenance = 43, CpoNotFound = 47, NoPrilalinOtasFound = 52, NoFirmwarePackageFound = 54, NoSoftwarePackageFound = 55,
        UserAlreadyExists = 58, WallBoxAlreadyExists = 62, WallBoxIsNotCharging = 65, RfidAlreadyExists = 69, NetworkHasWallboxesWithOcpp = 72,
        EcoModeTypeCannotBeSelected = 80, EvseNotFilledErr = 83, DeviceNotPairableErr = 84, InvalidRfid = 200, InvalidContract = 202, InvalidEmail = 220,
        CannotStartChargeWhenSessionAlreadyExists = 312, DeviceNotReachable = 314, ErrorNoOngoingSession = 359;

    static readonly Dictionary<string, string> EvseNames = new() { ["esP32"] = "softwareVersion", ["stmVersion"] = "firmwareVersion", ["operationgMode"] = "operationMode" };
    static readonly Dictionary<string, string> PairNames = new(EvseNames) { ["wallboxName"] = "evseName" };
    static readonly Dictionary<string, string> PatchNames = new() { ["espVersion"] = "softwareVersion", ["stmVersion"] = "firmwareVersion" };
    static readonly Dictionary<string, string> RegisterNames = new() { ["zipCode"] = "cap", ["phone"] = "telefono" };

    public static void Map(WebApplication app, BackendServer server)
    {
        var st = server.Store;

        void On(string method, string pattern, Func<Req, IResult> handler, bool anonymous = false) =>
            app.MapMethods("/" + pattern, new[] { method }, (HttpContext c) =>
            {
                var r = new Req(c);
                if (!anonymous && (r.User = server.Identity.UserOf(c)) == null) return Err(401, 0, "Missing, invalid or expired bearer token");
                try
                {
                    lock (st) return handler(r);
                }
                catch (Exception e) when (e is InvalidOperationException or FormatException or ArgumentException or KeyNotFoundException)
                {
                    return Err(400, InvalidContract, e.Message);
                }
            });

        IResult Evse(Req r, out JsonObject e) => st.Evses.TryGetValue(r["sn"] ?? "", out e) ? null : Err(404, NoWallBoxFound, $"Wallbox {r["sn"]} not found");
        IResult Net(Req r, out JsonObject n) => st.Networks.TryGetValue(r["uid"] ?? "", out n) ? null : Err(404, NoNetworkFound, $"Network {r["uid"]} not found");
        IResult User(Req r, out JsonObject u) => st.Users.TryGetValue(r["email"] ?? "", out u) ? null : Err(404, NoUserFound, $"User {r["email"]} not found");
        IResult Rfid(Req r, out JsonObject f) => st.Rfids.TryGetValue(r["rfid"] ?? "", out f) ? null : Err(404, NoRfidFound, $"RFID {r["rfid"]} not found");
        IResult Socket(Req r, out JsonObject e, out JsonObject s)
        {
            (e, s) = st.FindSocket(r["sn"]);
            return s != null ? null : Err(404, NoWallBoxFound, $"Socket {r["sn"]} not found");
        }
        IResult Member(JsonObject n, string email, out JsonObject m) =>
            (m = st.Member(n.S("uid"), email)) != null ? null : Err(404, UserIsNotAMemberOfTheNetwork, $"{email} is not a member of the network");
        IResult NetMember(Req r, out JsonObject n, out JsonObject m)
        {
            m = null;
            return Net(r, out n) ?? Member(n, r["email"], out m);
        }
        IResult Done(object _) => Ok(null);
        IResult Touch(JsonObject o)
        {
            o["updated"] = Iso(DateTime.UtcNow);
            foreach (var socket in o.A("sockets").OfType<JsonObject>()) socket["evseIsThreePhase"] = o.B("evseIsThreePhase");
            return Ok(null);
        }
        JsonArray Many(IEnumerable<JsonObject> items) => items.Select(x => (JsonNode)Out(x)).ToJsonArray();

        // Sessions newest first (the app pages with chargesEndTs = last telemetryDate - 1), filtered by the query.
        IResult Sessions(Req r, Func<JsonObject, bool> scope)
        {
            long from = r.QLong("chargesStartTs", 0), to = r.QLong("chargesEndTs", long.MaxValue), limit = r.QLong("limitPerPage", 0);
            List<string> users = r.Qs("users"), rfids = r.Qs("rfids"), evses = r.Qs("evses");
            var notAuth = r.QBool("notAuthenticatedTransaction") == true;
            var byWho = users.Count > 0 || rfids.Count > 0 || notAuth;
            var list = st.Sessions.Where(s => scope(s) && s.L("end") >= from && s.L("end") <= to
                    && (evses.Count == 0 || evses.Contains(s.S("serialNumber"), Ci))
                    && (!byWho || users.Contains(s.S("email") ?? "", Ci) || rfids.Contains(s.S("rfidSerialNumber") ?? "", Ci)
                        || notAuth && s.S("email") == null && s.S("rfidSerialNumber") == null))
                .OrderByDescending(s => s.L("end"));
            return Ok((limit > 0 ? list.Take((int)limit) : list).Select(s => (JsonNode)st.Transaction(s, r.User)).ToJsonArray());
        }

        // ---- server, configuration, device profiles, countries, time zones
        On("GET", "v3/serverConfigurations/isOnline", r => Ok(new JsonObject { ["isOnline"] = server.Online }), true);
        On("GET", "v3/appconfigurations", r => Ok(new JsonArray(st.AppConfiguration.DeepClone())));
        On("GET", "v3/otaconfigurations", r => Ok(new JsonArray(st.OtaConfiguration.DeepClone())));
        On("GET", "v3/deviceProfiles", r => Ok(Many(st.DeviceProfiles.OfType<JsonObject>().Where(p => r.QBool("supportForRfids") != true || p.B("supportsRfid")))));
        On("GET", "v3/deviceProfiles/{name}", r => st.Profile(r["name"]) is { } p ? Ok(Out(p)) : Err(404, NoDeviceProfileFound, $"Device profile {r["name"]} not found"));

        JsonNode Country(JsonObject c, string culture) => new JsonObject
        {
            ["name"] = c.S("name"), ["translatedName"] = c["names"].S(culture.Split('-')[0].ToLowerInvariant()) ?? c.S("name"),
            ["isEuropean"] = c.B("isEuropean"), ["culture"] = culture
        };
        On("GET", "v3/countries", r =>
        {
            // The smallest bounding box holding the point, else the box whose centre is nearest.
            double lat = r.QDouble("latitude"), lon = r.QDouble("longitude");
            double Box(JsonObject c, int i) => c["box"] is JsonArray b && b.Count == 4 ? (double)b[i] : 0;
            bool Inside(JsonObject c) => lat >= Box(c, 0) && lon >= Box(c, 1) && lat <= Box(c, 2) && lon <= Box(c, 3);
            double Size(JsonObject c) => (Box(c, 2) - Box(c, 0)) * (Box(c, 3) - Box(c, 1));
            double Distance(JsonObject c) => Math.Pow((Box(c, 0) + Box(c, 2)) / 2 - lat, 2) + Math.Pow(((Box(c, 1) + Box(c, 3)) / 2 - lon) * Math.Cos(lat * Math.PI / 180), 2);
            var countries = st.Countries.OfType<JsonObject>().ToList();
            var nearest = countries.Where(Inside).MinBy(Size) ?? countries.MinBy(Distance);
            return nearest == null ? Err(404, NoCountryFound, "No country found") : Ok(Country(nearest, r.Q("culture") ?? "en-US"));
        }, true);
        On("GET", "v3/countries/{culture}", r => Ok(st.Countries.OfType<JsonObject>().Select(c => Country(c, r["culture"])).ToJsonArray()), true);
        On("GET", "v3/countries/{culture}/search", r =>
        {
            var found = st.Countries.OfType<JsonObject>().Select(c => Country(c, r["culture"]))
                .Where(c => c.S("translatedName").Contains(r.Q("searchPattern") ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
            return found.Count == 0 ? Err(404, NoCountriesFound, "No countries found") : Ok(found.ToJsonArray());
        }, true);
        On("GET", "v3/timezones", r =>
        {
            var id = r.Q("userTimeZoneId");
            var known = st.TimeZones.Any(t => Eq(t.S("id"), id));
            return Ok(new JsonObject { ["timeZones"] = st.TimeZones.DeepClone(), ["userTimeZoneId"] = known ? id : st.Settings.S("defaultTimeZone") });
        });

        // ---- CPOs and firmware
        On("GET", "v3/cpos", r => Ok(Many(st.Cpos.OfType<JsonObject>().Where(c => (r.QBool("onlyVisible") != true || c.B("visible"))
            && (r.Q("deviceProfileName") is not { } p || c.A("otas").Any(o => Eq(o.S("deviceProfile"), p)))))));
        On("POST", "v3/cpos/{cpo}/evses", r =>
        {
            if (st.Cpo(r["cpo"]) is not { } cpo) return Err(404, CpoNotFound, $"CPO {r["cpo"]} not found");
            if (!st.Evses.TryGetValue(r.Body.S("serialNumber") ?? "", out var e)) return Err(404, NoWallBoxFound, "Wallbox not found");
            e["_cpo"] = cpo.S("name");
            return Ok(null);
        });
        On("GET", "v3/cpos/{cpo}/otas", r =>
        {
            if (st.Cpo(r["cpo"]) is not { } cpo) return Err(404, CpoNotFound, $"CPO {r["cpo"]} not found");
            var names = r.Qs("deviceProfileNames");
            var otas = cpo.A("otas").OfType<JsonObject>().Where(o => names.Count == 0 || names.Contains(o.S("deviceProfile"), Ci)).Select(st.Ota).Where(o => o != null).ToList();
            return otas.Count == 0 ? Err(404, NoPrilalinOtasFound, "No OTA for these device profiles") : Ok(otas.ToJsonArray());
        });
        On("GET", "v3/evses/{sn}/cpo", r => Evse(r, out var e) ?? (st.Cpo(e.S("_cpo")) is { } c ? Ok(Out(c)) : Err(404, CpoNotFound, "The wallbox has no CPO")));
        On("DELETE", "v3/evses/{sn}/cpo", r => Evse(r, out var e) ?? Done(e.Remove("_cpo")));
        On("GET", "v3/dazeotas/default/{profile}", r => st.Ota(st.DefaultVersions(r["profile"])) is { } o ? Ok(o) : Err(404, NoPrilalinOtasFound, $"No OTA for {r["profile"]}"));
        On("GET", "v3/prilalinOtas/downloadota/{id}", r => st.FirmwareBytes.TryGetValue(r["id"], out var bytes)
            ? Results.Bytes(bytes, "application/octet-stream") : Err(404, NoFirmwarePackageFound, $"Firmware {r["id"]} not found"));
        On("GET", "v3/evses/{sn}/assignedOta", r => Evse(r, out var e) ?? (st.AssignedOta(e) is { } o ? Ok(o) : Err(404, NoPrilalinOtasFound, "No OTA assigned")));
        On("PUT", "v3/evses/{sn}/otas", r =>
        {
            if (Evse(r, out var e) is { } err) return err;
            var profile = e.S("deviceProfile");
            if (st.Profile(profile) == null) return Err(404, NoDeviceProfileFound, $"Device profile {profile} not found");
            var defaults = st.DefaultVersions(profile, e);
            string stmVersion = r.Body.S("versionStm") is { Length: > 0 } s1 ? s1 : defaults.S("versionStm"), espVersion = r.Body.S("versionEsp") is { Length: > 0 } s2 ? s2 : defaults.S("versionEsp");
            if (stmVersion == null && espVersion == null) return Err(404, NoPrilalinOtasFound, $"No OTA for {profile}");
            if (st.Package(profile, "FIRMWARE", stmVersion) is not { } stm) return Err(404, NoFirmwarePackageFound, $"Firmware {stmVersion} not found or not enabled");
            if (st.Package(profile, "SOFTWARE", espVersion) is not { } esp) return Err(404, NoSoftwarePackageFound, $"Software {espVersion} not found or not enabled");
            e["assignedFirmwarePackage"] = Store.PackageInfo(stm);
            e["assignedSoftwarePackage"] = Store.PackageInfo(esp);
            e["_assignedStm"] = stm.S("id");
            e["_assignedEsp"] = esp.S("id");
            if (r.Body.B("autoUpdate")) e["canBeAutomaticallyUpdate"] = true;
            return Ok(new JsonObject
            {
                ["id"] = e.S("id"), ["deviceProfileId"] = e.S("deviceProfileId"), ["serialNumber"] = e.S("serialNumber"), ["deviceName"] = e.S("evseName"),
                ["actualStmVersion"] = e.S("firmwareVersion"), ["actualEsp32Version"] = e.S("softwareVersion"), ["assignedStmVersion"] = stm.S("version"),
                ["assignedStmSize"] = stm.L("size").ToString(), ["assignedEsp32Version"] = esp.S("version"), ["assignedEsp32Size"] = esp.L("size").ToString()
            });
        });

        // ---- chargers
        On("POST", "v3/evses", r =>
        {
            var sn = r.Body.S("serialNumber");
            if (string.IsNullOrWhiteSpace(sn)) return Err(400, InvalidContract, "serialNumber is required");
            if (st.Evses.ContainsKey(sn)) return Err(422, WallBoxAlreadyExists, $"Wallbox {sn} already exists");
            var e = st.AddEvse(sn);
            e["evseName"] = r.Body.S("evseName") ?? sn;
            e["canBeAutomaticallyUpdate"] = r.Body.B("canBeAutomaticallyUpdate");
            return Ok(null, 201);
        });
        On("GET", "v3/evses/{sn}", r => Evse(r, out var e) ?? Ok(Out(e)));
        On("PUT", "v3/evses/{sn}", r => Evse(r, out var e) ?? Touch(Merge(e, r.Body, EvseNames, "serialNumber")));
        On("PUT", "v3/evses/{sn}/pair", r => Evse(r, out var e) ?? Touch(Merge(e, r.Body, EvseNames, "serialNumber")));
        On("PATCH", "v3/evses/{sn}", r => Evse(r, out var e) ?? Touch(Merge(e, r.Body, PatchNames, "serialNumber", "updated")));
        On("GET", "v3/evses/{sn}/active", r => Evse(r, out var e) ?? Ok(e.B("active")));
        On("GET", "v3/evses/{sn}/tokens", r => Evse(r, out var e) ?? Ok(st.Tokens(e)));
        On("PUT", "v3/evses/{sn}/rechargeModality", r =>
        {
            if (Evse(r, out var e) is { } err) return err;
            var modality = r.Body.L("newRechargeModality");
            if (modality is < 1 or > 3) return Err(400, InvalidContract, "newRechargeModality must be 1, 2 or 3");
            e["_modality"] = modality;
            e["ecoModeEnabled"] = modality != 1;
            return Touch(e);
        });
        On("GET", "v3/evses/{sn}/network", r =>
        {
            if (Evse(r, out var e) is { } err) return err;
            if (Eq(e.S("_network"), Store.Bucket)) return Err(422, DeviceIsInBucketNetwork, "The wallbox is in the bucket network");
            if (st.Profile(e.S("deviceProfile")) == null) return Err(422, DeviceNotPairableErr, "The wallbox's device profile cannot be paired");
            return st.NetworkOf(e) is { } n ? Ok(Out(n)) : Err(422, EvseNotFilledErr, "The wallbox is in no network");
        });
        On("GET", "v3/evses/{sn}/rfids", r => Evse(r, out var e) ?? Ok(Many(st.Rfids.Values.Where(f => f.Strs("_evses").Contains(e.S("serialNumber"), Ci)))));
        On("GET", "v3/evses/{sn}/rechargeSessions", r => Evse(r, out var e) ?? Sessions(r, s => Eq(s.S("serialNumber"), e.S("serialNumber"))));
        On("GET", "v3/evses/{sn}/rechargeSessions/{sessionId}", r =>
        {
            if (Evse(r, out var e) is { } err) return err;
            var id = long.TryParse(r["sessionId"], out var v) ? v : -1;
            return st.Sessions.FirstOrDefault(s => Eq(s.S("serialNumber"), e.S("serialNumber")) && s.L("sessionId") == id) is { } session
                ? Ok(st.SessionDetails(session)) : Err(404, NoUserChargeTransactionsFound, $"Session {id} not found");
        });
        On("POST", "v3/evses/{sn}/configurations/{name}", r =>
        {
            if (Evse(r, out var e) is { } err) return err;
            if (!e.B("active")) return Err(422, DeviceNotReachable, "The wallbox is offline");
            var b = r.Body;
            switch (r["name"].ToLowerInvariant())
            {
                case "scheduledautostart":
                    e["scheduling"] = b.B("active");
                    if (b?["schedules"] is JsonArray schedules) e["schedules"] = schedules.DeepClone();
                    if (b.B("active")) e["autostart"] = false;
                    break;
                case "scclimit": e["sccLimit"] = b.L("sccLimit"); break;
                case "autostart":
                    e["autostart"] = b.B("autostart");
                    if (b.B("autostart")) e["scheduling"] = false;
                    break;
                case "localmasterstaticavailablepower": e["localMasterStaticAvailablePower"] = b.L("localMasterStaticAvailablePower"); break;
                case "ocpp":
                    e["isOcppMode"] = b.B("ocppOn");
                    e["ocppServer"] = b.S("ocppLink");
                    foreach (var c in b.A("socketConfigs").OfType<JsonObject>())
                        if (e.A("sockets").OfType<JsonObject>().FirstOrDefault(s => Eq(s.S("serialNumber"), c.S("socketSerialNumber"))) is { } s) s["ocppId"] = c.S("ocppId");
                    break;
                default: return Err(404, 0, $"Unknown configuration {r["name"]}");
            }
            return Touch(e);
        });

        // ---- maintenance locks
        On("GET", "v3/evses/{sn}/maintenance", r => Evse(r, out var e) ?? (e.S("_maintenance") != null ? Ok(true) : Err(404, NoWallBoxInMaintenanceFound, "The wallbox is not in maintenance")));
        On("DELETE", "v3/evses/{sn}/maintenance", r => Evse(r, out var e) ?? Done(e.Remove("_maintenance")));
        On("POST", "v3/networks/{uid}/evses/{sn}/maintenance", r =>
        {
            if (Evse(r, out var e) is { } err) return err;
            if (e.S("_maintenance") is { } held && !Eq(held, r["uid"])) return Err(422, CannotPutWallBoxInMaintenance, "The wallbox is in maintenance for another network");
            e["_maintenance"] = r["uid"];
            return Ok(true);
        });
        On("GET", "v3/maintenances", r =>
        {
            st.Evses.TryGetValue(r.Q("serialNumber") ?? "", out var e);
            var uid = e?.S("_maintenance") ?? e?.S("_network");
            return uid != null && st.Maintenances.TryGetValue(uid, out var m) ? Ok(m) : Err(404, NoNetworkInMaintenanceFound, "No network in maintenance");
        });
        On("GET", "v3/maintenances/{uid}", r => st.Maintenances.TryGetValue(r["uid"], out var m) ? Ok(m) : Err(404, NoNetworkInMaintenanceFound, "The network is not in maintenance"));
        On("POST", "v3/maintenances", r =>
        {
            var uid = r.Body.S("networkUid") ?? "";
            var email = r.Body.S("userEmail") ?? r.User;
            if (!st.Networks.ContainsKey(uid)) return Err(404, NoNetworkFound, $"Network {uid} not found");
            if (st.Maintenances.TryGetValue(uid, out var held) && !Eq(held.S("userEmail"), email))
                return Err(422, NetworkIsInMaintenance, $"The network is in maintenance by {held.S("userEmail")}");
            st.Maintenances[uid] = new JsonObject { ["createDate"] = Iso(DateTime.UtcNow), ["networkUid"] = uid, ["userEmail"] = email };
            return Ok(true);
        });
        On("DELETE", "v3/maintenances/{uid}", r =>
        {
            st.Maintenances.Remove(r["uid"]);
            foreach (var e in st.Evses.Values.Where(e => Eq(e.S("_maintenance"), r["uid"]))) e.Remove("_maintenance");
            return Ok(null);
        });

        // ---- networks
        On("POST", "v3/networks", r =>
        {
            var admin = r.Body.S("adminUser") ?? r.User;
            if (!st.Users.TryGetValue(admin ?? "", out var user)) return Err(404, NoUserFound, $"User {admin} not found");
            var n = Merge(st.NewNetwork(), r.Body, null, "adminUser", "uid", "id");
            st.Networks[n.S("uid")] = n;
            st.Members.Add(new JsonObject { ["networkUid"] = n.S("uid"), ["email"] = user.S("email"), ["role"] = 0, ["evses"] = new JsonArray() });
            var response = r.Body.DeepClone().AsObject();
            response["uid"] = n.S("uid");
            response["networkType"] = n.L("networkType");
            response["updated"] = n.S("updated");
            return Ok(response, 201);
        });
        On("PUT", "v3/networks", r => st.Networks.TryGetValue(r.Body.S("uid") ?? "", out var n)
            ? Touch(Merge(n, r.Body, new Dictionary<string, string> { ["displayName"] = "name" }, "uid", "id")) : Err(404, NoNetworkFound, "Network not found"));
        On("GET", "v3/networks/{uid}", r => Net(r, out var n) ?? Ok(Out(n)));
        On("DELETE", "v3/networks/{uid}", r =>
        {
            if (Net(r, out var n) is { } err) return err;
            var uid = n.S("uid");
            var evses = st.EvsesIn(uid).ToList();
            if (r.QBool("preventIfOcpp") == true && evses.Any(e => e.B("isOcppMode"))) return Err(422, NetworkHasWallboxesWithOcpp, "The network has OCPP wallboxes");
            if (r.QBool("forceDelete") != true && evses.Count > 0) return Err(422, NetworkHasWallboxes, "The network has wallboxes");
            foreach (var e in evses) st.Detach(e);
            st.Networks.Remove(uid);
            st.Members.RemoveAll(m => Eq(m.S("networkUid"), uid));
            foreach (var key in st.Rfids.Where(f => Eq(f.Value.S("_network"), uid)).Select(f => f.Key).ToList()) st.Rfids.Remove(key);
            st.Maintenances.Remove(uid);
            return Ok(true);
        });
        On("GET", "v3/networks/{uid}/evses", r => Net(r, out var n) ?? Ok(Many(st.EvsesIn(n.S("uid")))));
        On("POST", "v3/networks/{uid}/evses", r =>
        {
            var bucket = Eq(r["uid"], Store.Bucket);
            JsonObject n = null;
            if (!bucket && Net(r, out n) is { } err) return err;
            if (!st.Evses.TryGetValue(r.Body.S("serialNumber") ?? "", out var e)) return Err(404, NoWallBoxFound, "Wallbox not found");
            if (st.NetworkOf(e) is { } other && (bucket || !Eq(other.S("uid"), n.S("uid")))) return Err(422, WallBoxInMoreThanOneNetwork, "The wallbox is already in another network");
            e["_network"] = bucket ? Store.Bucket : n.S("uid");
            return Ok(true);
        });
        On("DELETE", "v3/networks/{uid}/evses/{sn}", r =>
        {
            if (Net(r, out var n) is { } err) return err;
            if (Evse(r, out var e) is { } err2) return err2;
            if (!Eq(e.S("_network"), n.S("uid"))) return Err(404, NoWallBoxInNetworkFound, "The wallbox is not in this network");
            st.Detach(e);
            return Ok(null);
        });
        On("POST", "v3/networks/{uid}/evses/pair", r =>
        {
            if (Net(r, out var n) is { } err) return err;
            var attributes = r.Body?["evsePairingAttributes"];
            if (!st.Evses.TryGetValue(attributes.S("serialNumber") ?? "", out var e)) return Err(404, NoWallBoxFound, "Wallbox not found");
            if (st.NetworkOf(e) is { } other && !Eq(other.S("uid"), n.S("uid"))) return Err(422, WallBoxInMoreThanOneNetwork, "The wallbox is already in another network");
            Touch(Merge(e, attributes, PairNames, "serialNumber"));
            e["_network"] = n.S("uid");
            return Touch(Merge(n, r.Body?["networkPairingAttributes"], null, "id", "uid"));
        });
        On("PATCH", "v3/networks/{uid}/ecoModes/{type}", r =>
        {
            if (Net(r, out var n) is { } err) return err;
            if (!int.TryParse(r["type"], out var type) || type is < 0 or > 3) return Err(400, EcoModeTypeCannotBeSelected, $"Unknown eco mode {r["type"]}");
            n["ecoModeType"] = type;
            n["ecoModeEnabled"] = type != 0;
            n["smartTariffEnabled"] = type == 3;
            if (r.Body?["ecoSchedule"] is JsonArray schedule) n["ecoSchedule"] = schedule.DeepClone();
            if (r.Body?["selfConsumptionEnabledOutOfTimeSlot"] is JsonValue outOfSlot) n["selfConsumptionEnabledOutOfTimeSlot"] = outOfSlot.DeepClone();
            return Touch(n);
        });
        On("GET", "v3/networks/{uid}/rechargeSessions", r => Net(r, out var n) ?? Sessions(r, s => Eq(st.Evses.GetValueOrDefault(s.S("serialNumber"))?.S("_network"), n.S("uid"))));

        // ---- network members
        On("GET", "v3/networks/{uid}/members", r => Net(r, out var n) ?? Ok(st.Members.Where(m => Eq(m.S("networkUid"), n.S("uid"))).Select(m => (JsonNode)st.MemberOut(m)).ToJsonArray()));
        On("POST", "v3/networks/{uid}/members", r =>
        {
            if (Net(r, out var n) is { } err) return err;
            var email = r.Body.S("email");
            if (!st.Users.TryGetValue(email ?? "", out var user)) return Err(404, NoUserFound, $"User {email} does not exist");
            if (st.Member(n.S("uid"), email) != null) return Err(422, UserIsAlreadyInNetwork, $"User {email} is already in the network");
            var role = r.Body.L("memberRole");
            if (role == 1 && r.Body.A("evses").Count == 0) return Err(422, CannotAddBaseUserWithoutAtLeastOneWallbox, "A base member needs at least one wallbox");
            st.Members.Add(new JsonObject { ["networkUid"] = n.S("uid"), ["email"] = user.S("email"), ["role"] = role, ["evses"] = r.Body.A("evses").DeepClone() });
            return Ok(true, 201);
        });
        On("DELETE", "v3/networks/{uid}/members/{email}", r =>
        {
            if (NetMember(r, out var n, out var m) is { } err) return err;
            if (m.L("role") == 0 && st.Admins(n.S("uid")) == 1) return Err(422, CantDeleteLastAdminFromNetwork, "The last administrator cannot leave the network");
            st.Members.Remove(m);
            return Ok(null);
        });
        On("PATCH", "v3/networks/{uid}/members/{email}", r =>
        {
            if (NetMember(r, out var n, out var m) is { } err) return err;
            var role = r.Body.L("memberRole");
            if (m.L("role") == 0 && role != 0 && st.Admins(n.S("uid")) == 1) return Err(422, CantDeleteLastAdminFromNetwork, "The network needs an administrator");
            m["role"] = role;
            return Ok(null);
        });
        On("GET", "v3/networks/{uid}/members/{email}/evses", r =>
        {
            if (NetMember(r, out var n, out var m) is { } err) return err;
            return Ok(Many(st.EvsesIn(n.S("uid")).Where(e => m.L("role") == 0 || m.Strs("evses").Contains(e.S("serialNumber"), Ci))));
        });
        On("DELETE", "v3/networks/{uid}/members/{email}/evses/{sn}", r =>
        {
            if (NetMember(r, out var n, out var m) is { } err) return err;
            RemoveStr(Arr(m, "evses"), r["sn"]);
            if (st.Users.TryGetValue(r["email"], out var u)) RemoveStr(Arr(u, "_evses"), r["sn"]);
            return Ok(null);
        });

        // ---- RFID cards
        On("GET", "v3/networks/{uid}/rfids", r => Net(r, out var n) ?? Ok(Many(st.Rfids.Values.Where(f => Eq(f.S("_network"), n.S("uid"))))));
        On("GET", "v3/networks/{uid}/members/{email}/rfids", r => Net(r, out var n)
            ?? Ok(Many(st.Rfids.Values.Where(f => Eq(f.S("_network"), n.S("uid")) && Eq(f.S("associatedUser"), r["email"])))));
        On("GET", "v3/networks/{uid}/rfids/{rfid}/evses", r => Rfid(r, out var f) ?? Net(r, out _) ?? Ok(f.Strs("_evses").Select(x => (JsonNode)x).ToJsonArray()));
        On("POST", "v3/networks/{uid}/rfids", r =>
        {
            if (Net(r, out var n) is { } err) return err;
            var sn = r.Body.S("serialNumber");
            if (string.IsNullOrWhiteSpace(sn)) return Err(400, InvalidRfid, "serialNumber is required");
            if (st.Rfids.ContainsKey(sn)) return Err(422, RfidAlreadyExists, $"RFID {sn} already exists");
            st.Rfids[sn] = new JsonObject
            {
                ["serialNumber"] = sn, ["name"] = r.Body.S("name"), ["createUser"] = r.Body.S("createUser") ?? r.User, ["associatedUser"] = r.Body.S("associatedUser"),
                ["type"] = r.Body.L("type"), ["_network"] = n.S("uid"), ["_evses"] = r.Body.A("evses").DeepClone()
            };
            return Ok(null, 201);
        });
        On("DELETE", "v3/networks/{uid}/rfids/{rfid}", r => Rfid(r, out var f) ?? Net(r, out _) ?? Done(st.Rfids.Remove(f.S("serialNumber"))));
        On("GET", "v3/rfids/{rfid}", r => Rfid(r, out var f) ?? Ok(Out(f)));
        On("PUT", "v3/rfids/{rfid}", r =>
        {
            if (Rfid(r, out var f) is { } err) return err;
            if (r.Body.S("name") is { } name) f["name"] = name;
            f["associatedUser"] = r.Body.S("associatedUser");
            if (r.Body.S("networkUid") is { } uid) f["_network"] = uid;
            return Ok(null);
        });
        On("POST", "v3/rfids/{rfid}/evses", r =>
        {
            if (Rfid(r, out var f) is { } err) return err;
            var evses = Arr(f, "_evses");
            foreach (var sn in r.Body.Strs("evseSerialNumbers").Where(sn => !f.Strs("_evses").Contains(sn, Ci))) evses.Add(sn);
            return Ok(null);
        });
        On("DELETE", "v3/rfids/{rfid}/evses/{sn}", r =>
        {
            if (Rfid(r, out var f) is { } err) return err;
            RemoveStr(Arr(f, "_evses"), r["sn"]);
            return Ok(null);
        });

        // ---- users
        On("POST", "v3/users/register", r =>
        {
            var email = r.Body.S("email");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) return Err(400, InvalidEmail, "A valid email is required");
            if (st.Users.ContainsKey(email)) return Err(422, UserAlreadyExists, $"User {email} already exists");
            return Ok(Out(st.AddUser(email, r.Body, RegisterNames, "password")), 201);
        }, true);
        On("GET", "v3/users/{email}", r => User(r, out var u) ?? Ok(Out(u)));
        On("PUT", "v3/users/{email}", r => User(r, out var u) ?? Touch(Merge(u, r.Body, null, "id", "identityId", "email")));
        On("DELETE", "v3/users/{email}", r =>
        {
            if (User(r, out var u) is { } err) return err;
            var email = u.S("email");
            st.Users.Remove(email);
            st.Members.RemoveAll(m => Eq(m.S("email"), email));
            foreach (var key in st.Vehicles.Where(v => Eq(v.Value.S("_owner"), email)).Select(v => v.Key).ToList()) st.Vehicles.Remove(key);
            return Ok(null);
        });
        On("POST", "v3/users/{email}/evses", r =>
        {
            if (User(r, out var u) is { } err) return err;
            if (!st.Evses.TryGetValue(r.Body.S("serialNumber") ?? "", out var e)) return Err(404, NoWallBoxFound, "Wallbox not found");
            if (!u.Strs("_evses").Contains(e.S("serialNumber"), Ci)) Arr(u, "_evses").Add(e.S("serialNumber"));
            return Ok(st.Tokens(e));
        });
        On("GET", "v3/users/{email}/vehicle", r => User(r, out var u)
            ?? (st.Vehicles.Values.FirstOrDefault(v => Eq(v.S("_owner"), u.S("email"))) is { } v ? Ok(Out(v)) : Err(404, 0, "The user has no vehicle")));
        On("GET", "v3/users/{email}/evses", r =>
        {
            if (User(r, out var u) is { } err) return err;
            var email = u.S("email");
            var serials = r.Qs("SerialNumbers");
            string status = r.Q("Status"), profile = r.Q("DeviceProfileName"), network = r.Q("NetworkName");
            var wifi = r.QBool("WifiEnabled");
            var evses = st.VisibleEvses(email).Where(e => (serials.Count == 0 || serials.Contains(e.S("serialNumber"), Ci))
                && (status == null || Store.Primary(e).L("lastStatus").ToString() == status) && (profile == null || Eq(e.S("deviceProfile"), profile))
                && (network == null || Eq(st.NetworkOf(e).S("name"), network)) && (wifi == null || e.B("wifiEnabled") == wifi));
            return Ok(evses.Select(e => (JsonNode)st.EvseWithNetwork(e, email)).ToJsonArray());
        });
        On("GET", "v3/users/{email}/networks", r =>
        {
            if (User(r, out var u) is { } err) return err;
            var stats = r.QBool("includeStats") != false;
            return Ok(st.Members.Where(m => Eq(m.S("email"), u.S("email")) && st.Networks.ContainsKey(m.S("networkUid"))).Select(m =>
            {
                var uid = m.S("networkUid");
                var o = Out(st.Networks[uid]);
                o["isAdmin"] = m.L("role") == 0;
                if (stats)
                {
                    o["numEvsesInNetwork"] = st.EvsesIn(uid).Count();
                    o["numUsersInNetwork"] = st.Members.Count(x => Eq(x.S("networkUid"), uid));
                    o["numRfidsInNetwork"] = st.Rfids.Values.Count(f => Eq(f.S("_network"), uid));
                }
                return (JsonNode)o;
            }).ToJsonArray());
        });
        On("GET", "v3/users/{email}/rfids", r => User(r, out var u) ?? Ok(Many(st.Rfids.Values.Where(f => Eq(f.S("associatedUser"), u.S("email"))
            && (r.Q("serialNumber") is not { } sn || f.Strs("_evses").Contains(sn, Ci))))));
        // An administrator sees every session of their networks' chargers, a base member only their own.
        On("GET", "v3/users/{email}/rechargeSessions", r => User(r, out var u) ?? Sessions(r, s =>
            st.NetworkOf(st.Evses.GetValueOrDefault(s.S("serialNumber") ?? "")) is { } n && st.Member(n.S("uid"), u.S("email")) is { } m
            && (m.L("role") == 0 || Eq(s.S("email"), u.S("email")))));

        // ---- sockets: live state and remote commands
        On("GET", "v3/sockets/{sn}/remoteInfo", r => Socket(r, out var e, out var s)
            ?? Ok(st.RemoteInfo(e, s, r.QBool("includeEcoInfo") == true, r.QBool("includeNextSchedule") == true)));
        On("GET", "v3/sockets/{sn}/commandAuthorizations", r => Socket(r, out var e, out var s) ?? Ok(st.Authorizations(e, s, r.Q("checkMode"))));
        On("POST", "v3/sockets/{sn}/smartTariffSession", r =>
        {
            if (Socket(r, out _, out var s) is { } err) return err;
            s["_smartTariff"] = r.Body?.DeepClone();
            return Ok(null);
        });
        On("POST", "v3/sockets/{sn}/commands/{command}", r =>
        {
            if (Socket(r, out var e, out var s) is { } err) return err;
            if (!e.B("active")) return Err(422, DeviceNotReachable, "The wallbox is offline");
            var session = s["_session"] as JsonObject;
            var now = Now;
            Store.Meter(s);
            switch (r["command"].ToLowerInvariant())
            {
                case "startcharge":
                    if (session != null) return Err(422, CannotStartChargeWhenSessionAlreadyExists, "A session is already running");
                    if (s.L("lastStatus") is not (2 or 5 or 6 or 7)) return Err(422, ErrorNoOngoingSession, "No vehicle is waiting on this socket");
                    s["_session"] = new JsonObject { ["start"] = Ms(now), ["email"] = r.User };
                    if (s.L("lastSessionId") == 0) s["lastSessionId"] = Ms(now);
                    s["lastSessionIdDateTime"] = Iso(now);
                    s["lastUId"] = r.User;
                    s["lastPower"] = Store.Power(e);
                    s["lastStatus"] = 3;
                    break;
                case "stopcharge":
                    // Stop pauses the session, as the wallbox does; playcharge resumes it.
                    if (session == null || s.L("lastStatus") != 3) return Err(422, WallBoxIsNotCharging, "No session is charging");
                    s["lastStatus"] = 5;
                    s["lastPower"] = 0;
                    break;
                case "playcharge":
                    if (session == null || s.L("lastStatus") == 3) return Err(422, WallBoxIsNotCharging, "No paused session");
                    s["lastStatus"] = 3;
                    s["lastPower"] = Store.Power(e);
                    break;
                default: return Err(404, 0, $"Unknown command {r["command"]}");
            }
            e["lastStatus"] = Store.Primary(e).L("lastStatus");
            return Ok(null);
        });

        // ---- vehicles
        On("POST", "v3/vehicles", r =>
        {
            var uid = Guid.NewGuid().ToString();
            var v = st.Vehicles[uid] = new JsonObject { ["uid"] = uid, ["attributes"] = r.Body?.DeepClone() ?? new JsonObject(), ["_owner"] = r.User };
            return Ok(Out(v), 201);
        });
        On("GET", "v3/vehicles/{id}", r => st.Vehicles.TryGetValue(r["id"], out var v) ? Ok(Out(v)) : Err(404, 0, "Vehicle not found"));
        On("PATCH", "v3/vehicles/{id}", r =>
        {
            if (!st.Vehicles.TryGetValue(r["id"], out var v)) return Err(404, 0, "Vehicle not found");
            Merge(v["attributes"] as JsonObject ?? (JsonObject)(v["attributes"] = new JsonObject()), r.Body);
            return Ok(null);
        });
        On("DELETE", "v3/vehicles/{id}", r => st.Vehicles.Remove(r["id"]) ? Ok(null) : Err(404, 0, "Vehicle not found"));
    }
}
