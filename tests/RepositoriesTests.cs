/*
 * Exercises the SQLite repositories and the file cache on real files in temporary folders.
 * DatabaseSettings.DatabasePath is process-wide, so every test class in the Database collection
 * shares one TempFolder. RepositoriesTests points that path at a new file in its constructor,
 * which xUnit runs once per test, and Init is run on each repository before anything is inserted.
 * CacheRepositoryTests use a folder of their own and read back through new CacheRepository
 * instances, which checks what persists in the folder and how scopes separate it.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.repositories.Maintenance.Models;
using prilalin.lorremex.repositories.Maintenance.Repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using SQLite;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>
/// DatabaseSettings.DatabasePath is static: every test class that touches the database joins this
/// collection, so they never run at the same time.
/// </summary>
[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<TempFolder>
{
}

/// <summary>
/// Fixture of the Database collection, created once for it; its folder under the system temp path
/// is named by a GUID in N format, 32 hex digits without dashes.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prilalin-tests-" + Guid.NewGuid().ToString("N"));

    public TempFolder() => Directory.CreateDirectory(Path);

    public void Dispose()
    {
        // ResetPool closes the connections sqlite-net keeps pooled, since an open connection can
        // keep a database file in use while the folder is deleted.
        SQLiteAsyncConnection.ResetPool();
        Directory.Delete(Path, true);
    }
}

/// <summary>
/// Each test gets a new database file in the shared temporary folder.
/// </summary>
[Collection("Database")]
public class RepositoriesTests
{
    /// <summary>
    /// A new GUID-named file for each test means no test sees another's rows; it is removed along
    /// with the shared folder.
    /// </summary>
    public RepositoriesTests(TempFolder folder) =>
        DatabaseSettings.DatabasePath = Path.Combine(folder.Path, Guid.NewGuid().ToString("N") + ".db3");

    [Fact]
    public async Task InsertReturnsTheIdThatGetFinds()
    {
        var wallboxes = new WallboxRepository();
        await wallboxes.Init();

        var first = await wallboxes.InsertAsync(new Wallbox { SerialNumber = "23DB070001" });
        var second = await wallboxes.InsertAsync(new Wallbox { SerialNumber = "23DB070002" });

        Assert.NotEqual(first, second);
        Assert.Equal("23DB070002", (await wallboxes.GetAsync(second)).SerialNumber);
        // second + 1 was never inserted, so the lookup returns null rather than throwing.
        Assert.Null(await wallboxes.GetAsync(second + 1));
    }

    [Fact]
    public async Task UserWallboxAndRelationLookupsFindTheirRowOrNull()
    {
        var users = new UserRepository();
        var wallboxes = new WallboxRepository();
        var relations = new UserWallboxRepository();
        await users.Init();
        await wallboxes.Init();
        await relations.Init();
        var userId = await users.InsertAsync(new User { IdentityId = "sub-1", Email = "User@Example.com" });
        // Users gets Id 1, and this extra wallbox takes Id 1 in its own table, so wallboxId is 2.
        // That keeps the swapped lookup below from matching by accident.
        await wallboxes.InsertAsync(new Wallbox { SerialNumber = "23DB070009" });
        var wallboxId = await wallboxes.InsertAsync(new Wallbox { SerialNumber = "23DB070001" });
        await relations.InsertAsync(new UserWallbox { UserId = userId, WallboxId = wallboxId, Favorite = true });

        Assert.Equal(userId, (await users.GetUserByIdentityIdAsync("sub-1")).Id);
        Assert.Null(await users.GetUserByIdentityIdAsync("sub-2"));
        // The email was stored with capitals and is found by its lower-case form.
        Assert.Equal(userId, (await users.FindUserByEmailAsync("user@example.com")).Id);
        Assert.Null(await users.FindUserByEmailAsync("other@example.com"));
        Assert.Equal(wallboxId, (await wallboxes.GetFromSerialNumberAsync("23DB070001")).Id);
        Assert.Null(await wallboxes.GetFromSerialNumberAsync("23DB070002"));
        Assert.True((await relations.GetRelationAsync(userId, wallboxId)).Favorite);
        // The arguments are user then wallbox; swapped as (2, 1) they match no relation.
        Assert.Null(await relations.GetRelationAsync(wallboxId, userId));
    }

    [Fact]
    public async Task FirmwareAndSoftwareAreToldApartAndTheDownloadedPackageWins()
    {
        var firmwares = new FirmwareRepository();
        await firmwares.Init();
        await firmwares.InsertAsync(new Firmware { Title = "DB07_STM", ProfileType = "p1", VersionNumber = "1.0", Bytes = [1] });
        await firmwares.InsertAsync(new Firmware { Title = "DB07_STM", ProfileType = "p1", VersionNumber = "1.0" });
        // The two DB07_STM rows share profile and version, and only one carries bytes. The STM
        // title is returned as firmware and the ESP title as software, both looked up by DB07
        // without a suffix.
        await firmwares.InsertAsync(new Firmware { Title = "DB07_ESP", ProfileType = "p1", VersionNumber = "1.0", Bytes = [2] });

        Assert.Equal(new byte[] { 1 }, (await firmwares.GetFirmwareAsync("DB07", "p1", "1.0")).Bytes);
        Assert.Equal(new byte[] { 2 }, (await firmwares.GetSoftwareAsync("DB07", "p1", "1.0")).Bytes);
        Assert.Null(await firmwares.GetFirmwareAsync("DB07", "p1", "2.0"));
        Assert.Null(await firmwares.GetSoftwareAsync("DB07", "p2", "1.0"));
    }

    [Fact]
    public async Task PendingEditsAreFoundAndClearedBySerialOrEntity()
    {
        var attributes = new AttributeRepository();
        var toUpload = new WallboxToUploadRepository();
        await attributes.Init();
        await toUpload.Init();
        var wallbox = new Wallbox { EntityId = "e1", SerialNumber = "23DB070001" };
        await attributes.InsertAsync(wallbox.GetAttribute(5));
        await toUpload.InsertAsync(new WallboxToUpload { SerialNumber = "23DB070001" });
        await toUpload.InsertAsync(new WallboxToUpload { SerialNumber = "23DB070001" });
        await toUpload.InsertAsync(new WallboxToUpload { SerialNumber = "23DB070002" });

        // The lookup needs both the type and the local id: DEVICE with 5 finds the row, ASSET with
        // 5 does not.
        Assert.Equal("e1", (await attributes.GetByLocalId("DEVICE", 5)).EntityId);
        Assert.Null(await attributes.GetByLocalId("ASSET", 5));

        // The services delete the pending edit with a freshly built attribute, which has no Id.
        await attributes.DeleteAsync(wallbox.GetAttribute(5));
        // Both pending uploads of 23DB070001 go in one call; the one for 23DB070002 stays.
        await toUpload.DeleteAllLocalRecordsBySerialNumber("23DB070001");

        Assert.Null(await attributes.GetByLocalId("DEVICE", 5));
        Assert.Equal(["23DB070002"], (await toUpload.GetAllAsync()).Select(x => x.SerialNumber));
    }

    [Fact]
    public async Task FirmwareUpdatesAndMaintenanceVersionsAreKeptBySerial()
    {
        var updateables = new UpdateableFirmwaresRepository();
        var versions = new WallboxVersionMaintenanceRepository();
        await updateables.Init();
        await versions.Init();
        await updateables.InsertAsync(new UpdateableFirmwares { SerialNumber = "23DB070001", AssignedStmVersion = "1", AssignedEsp32Version = "1" });
        await versions.InsertAsync(new WallboxVersionMaintenance { SerialNumber = "23DB070001", AssignedFirmwareVersion = "3" });

        // An empty version leaves the stored one as it is.
        await updateables.UpdateUpdateableFirmwareIfNeeded("23DB070001", "2", "");
        var updated = await updateables.GetBySerial("23DB070001");
        Assert.Equal(("2", "1"), (updated.AssignedStmVersion, updated.AssignedEsp32Version));
        Assert.Null(await updateables.GetBySerial("23DB070002"));
        Assert.Equal("3", (await versions.GetBySerialNumber("23DB070001")).AssignedFirmwareVersion);
        Assert.Null(await versions.GetBySerialNumber("23DB070002"));

        // After the delete by serial, the lookup gives null.
        await updateables.DeleteUpdateableFirmwareIfNeeded("23DB070001");
        Assert.Null(await updateables.GetBySerial("23DB070001"));
    }

    [Fact]
    public async Task GetLastReturnsTheNewestMigrationOrNull()
    {
        var migrations = new MigrationRepository();
        await migrations.Init();
        // A freshly created empty table gives null rather than throwing.
        Assert.Null(await migrations.GetLast());

        await migrations.InsertAsync(new Migration { Version = "1.0" });
        await migrations.InsertAsync(new Migration { Version = "1.1" });

        Assert.Equal("1.1", (await migrations.GetLast()).Version);
    }

    /// <summary>
    /// The migration's integrity check compares these with Orm.SqlType of the mapping; a missing
    /// table must give no columns.
    /// </summary>
    [Fact]
    public async Task TableInfoListsTheColumnsAsMapped()
    {
        var master = new MasterRepository();
        var wallboxes = new WallboxRepository();
        // Runs before Init on a new database file, so the Wallbox table does not exist yet.
        Assert.Empty(await master.GetTableInfo("Wallbox"));

        await wallboxes.Init();
        var mapping = await wallboxes.GetMapping();

        // Both sides are lower-cased so the type spellings compare. Assert.Equal compares the
        // sequences element by element, so the column order must match too.
        Assert.Equal(
            mapping.Columns.Select(c => (c.Name, Orm.SqlType(c, true, true).ToLowerInvariant())),
            (await master.GetTableInfo("Wallbox")).Select(c => (c.Name, c.Type.ToLowerInvariant())));
    }

    /// <summary>
    /// A column left by an older app version is dropped; the rows stay.
    /// </summary>
    [Fact]
    public async Task RecreateTableWithDataKeepsTheRows()
    {
        var wallboxes = new WallboxRepository();
        await wallboxes.Init();
        var connected = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        // ConnectionDate is compared by ticks and SCCLimit by value after the rebuild, so the copy
        // must keep both exactly.
        var id = await wallboxes.InsertAsync(new Wallbox { SerialNumber = "23DB070001", ConnectionDate = connected, SCCLimit = 16000 });
        using (var db = new SQLiteConnection(DatabaseSettings.DatabasePath))
        {
            // A separate synchronous connection alters the table behind the repository, so the
            // file no longer matches the Wallbox mapping.
            db.Execute("ALTER TABLE \"Wallbox\" ADD COLUMN \"Legacy\" varchar");
        }

        await wallboxes.RecreateTableWithData();

        var kept = await wallboxes.GetFromSerialNumberAsync("23DB070001");
        Assert.Equal((id, connected.Ticks, 16000u), (kept.Id!.Value, kept.ConnectionDate.Ticks, kept.SCCLimit));
        Assert.DoesNotContain(await new MasterRepository().GetTableInfo("Wallbox"), c => c.Name == "Legacy");
        // The next insert gets id + 1, so numbering continues after the copied row.
        Assert.Equal(id + 1, await wallboxes.InsertAsync(new Wallbox { SerialNumber = "23DB070002" }));
    }
}

public class CacheRepositoryTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own cache folder. Dispose deletes
    /// it only if it exists.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "prilalin-cache-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_folder))
        {
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// What the offline pages read after the app restarts, including chargers stored by interface.
    /// </summary>
    [Fact]
    public void ANewCacheOnTheSameFolderReturnsWhatWasAdded()
    {
        var cache = new CacheRepository(_folder);
        // The restarted instance reports ScopeExists without calling SetScope, so the scope is
        // read back from the folder.
        cache.SetScope("user@example.com");
        cache.Add<IEnumerable<IEvse>>("EvsesInNetwork_n1", [new EvseDto { SerialNumber = "23DB070001", Sockets = [new SocketDto { SerialNumber = "23DB070001", IsPrimary = true }] }]);
        cache.Add<IEnumerable<CountryDto>>("CountriesCache", [new CountryDto { Name = "Italia" }]);

        var restarted = new CacheRepository(_folder);

        Assert.True(restarted.ScopeExists());
        var evse = Assert.Single(restarted.Get<IEnumerable<IEvse>>("EvsesInNetwork_n1"));
        // Added as IEnumerable<IEvse>, the entry comes back as an EvseDto with its socket intact,
        // so the cache restores the concrete type behind the interface.
        Assert.Equal("23DB070001", Assert.IsType<EvseDto>(evse).Sockets.Single().SerialNumber);
        // Stored as IEnumerable<CountryDto> but read as List<CountryDto>: the type asked for may
        // differ from the one added.
        Assert.Equal("Italia", Assert.Single(restarted.Get<List<CountryDto>>("CountriesCache")).Name);
    }

    [Fact]
    public void ScopesAreKeptApart()
    {
        var first = new CacheRepository(_folder);
        first.SetScope("a@example.com");
        first.Add("DeviceProfileSupporterByRfidCache", new[] { "DB07" });

        var other = new CacheRepository(_folder);
        other.SetScope("b@example.com");
        // The same key under another scope gives null instead of a's array.
        Assert.Null(other.Get<string[]>("DeviceProfileSupporterByRfidCache"));

        var back = new CacheRepository(_folder);
        back.SetScope("a@example.com");
        // A new instance set back to scope a still finds the array, so using another scope
        // meanwhile did not remove it.
        Assert.Equal(["DB07"], back.Get<string[]>("DeviceProfileSupporterByRfidCache"));
    }
}
