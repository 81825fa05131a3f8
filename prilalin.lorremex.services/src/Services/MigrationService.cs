/*
 * Runs at startup to bring the local SQLite tables in line with the model classes. Migrate first
 * clears every table when the environment saved in secure storage differs from the current one. It
 * then looks at the migration table's columns and latest record, and runs the full pass only when
 * that table reports no columns, holds no record, or is stamped with another app version. The full
 * pass initialises each repository, compares each table's live columns, read through the master
 * repository, with the library's mapping for its model, rebuilds or drops tables that differ, and
 * finally records the current version. The generic helpers pick a repository by comparing
 * typeof(T) against a fixed list of models, so the per-model lists and dispatchers must be kept in
 * step.
 */
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Maintenance.Models;
using prilalin.lorremex.repositories.Maintenance.Repositories;
using Microsoft.Extensions.Logging;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using SQLite;
using Attribute = prilalin.lorremex.repositories.Models.Attribute;

namespace prilalin.lorremex.services.Services;

/// <summary>
/// Holds no state besides its dependencies and the version string. Every method awaits its steps
/// one after another, so tables are touched strictly in the order they are listed.
/// </summary>
public class MigrationService : IMigrationService
{
    #region Fields
    /// <summary>
    /// Read once in the constructor. Migrate compares it with the Version of the latest migration
    /// record, and StartMigrationAsync stores it in a new record, so a later start with the same
    /// version skips the full pass.
    /// </summary>
    private readonly string
        _appVersion;

    private readonly IUserRepository
        _userRepository;

    private readonly ILogger<MigrationService>
        _logger;

    private readonly IAttributeRepository
        _attributeRepository;

    private readonly IDeviceProfileRepository
        _deviceProfileRepository;

    /// <summary>
    /// Owns the migration records. Its table is initialised, checked, cleared and rebuilt like the
    /// others, and it also supplies the last record that decides whether the pass runs.
    /// </summary>
    private readonly IMigrationRepository
        _migrationRepository;

    private readonly IWallboxRepository
        _wallboxRepository;

    private readonly IPrivacyRepository
        _privacyRepository;

    private readonly IAppConfigurationRepository
        _appConfigurationRepository;

    private readonly IOtaConfigurationRepository
        _otaConfigurationRepository;

    private readonly INetworkMaintenanceRepository
        _networkMaintenanceRepository;

    private readonly IWallboxMaintenanceRepository
        _wallboxMaintenanceRepository;

    private readonly IUpdateableFirmwaresRepository
        _updateableFirmwaresRepository;

    private readonly INetworkRegistryToUploadRepository
        _networkRegistryToUploadRepository;

    private readonly IWallboxToUploadRepository
        _wallboxToUploadRepository;

    private readonly IWallboxFirmwareToUploadRepository
        _wallboxFirmwareToUploadRepository;

    private readonly IWallboxVersionMaintenanceRepository
        _wallboxVersionMaintenanceRepository;

    /// <summary>
    /// Used only to read a table's actual column list, with names and declared types; it is not
    /// part of the clear, Init or integrity lists.
    /// </summary>
    private readonly IMasterRepository
        _masterRepository;
    
    private readonly IFirmwareRepository
        _firmwareRepository;

    private readonly IUserWallboxRepository
        _userWallboxRepository;
    
    /// <summary>
    /// Keeps the environment name from the previous run, which decides whether all tables are
    /// cleared.
    /// </summary>
    private readonly ISecureStorageHelper
        _secureStorageHelper;
    
    #endregion

    #region Constructors

    /// <summary>
    /// Every dependency is stored as given; from appVersion only the result of Version() is kept.
    /// </summary>
    public MigrationService(ILogger<MigrationService>
                                logger,
                            IAttributeRepository
                                attributeRepository,
                            IDeviceProfileRepository
                                deviceProfileRepository,
                            IFirmwareRepository
                                firmwareRepository,
                            IMasterRepository
                                masterRepository,
                            IMigrationRepository
                                migrationRepository,
                            IUserRepository
                                userRepository,
                            IUserWallboxRepository
                                userWallboxRepository,
                            IWallboxRepository
                                wallboxRepository,                            
                            IPrivacyRepository
                                privacyRepository,
                            IAppConfigurationRepository
                                appConfigurationRepository,
                            IOtaConfigurationRepository
                                otaConfigurationRepository,
                            INetworkMaintenanceRepository
                                networkMaintenanceRepository,
                            IWallboxMaintenanceRepository
                                wallboxMaintenanceRepository,
                            IUpdateableFirmwaresRepository
                                updateableFirmwaresRepository,
                            INetworkRegistryToUploadRepository
                                networkRegistryToUploadRepository,
                            IWallboxToUploadRepository
                                wallboxToUploadRepository,
                            IWallboxFirmwareToUploadRepository
                                wallboxFirmwareToUploadRepository,
                            IWallboxVersionMaintenanceRepository
                                wallboxVersionMaintenanceRepository,
                            IAppVersion
                                appVersion, 
                            ISecureStorageHelper secureStorageHelper)
    {
        _appVersion = appVersion.Version();

        _logger = logger;
        _attributeRepository = attributeRepository;
        _deviceProfileRepository = deviceProfileRepository;
        _firmwareRepository = firmwareRepository;
        _masterRepository = masterRepository;
        _migrationRepository = migrationRepository;
        _userRepository = userRepository;
        _userWallboxRepository = userWallboxRepository;
        _wallboxRepository = wallboxRepository;
        _privacyRepository = privacyRepository;
        _appConfigurationRepository = appConfigurationRepository;
        _otaConfigurationRepository = otaConfigurationRepository;
        _networkMaintenanceRepository = networkMaintenanceRepository;
        _wallboxMaintenanceRepository = wallboxMaintenanceRepository;
        _updateableFirmwaresRepository = updateableFirmwaresRepository;
        _networkRegistryToUploadRepository = networkRegistryToUploadRepository;
        _wallboxToUploadRepository = wallboxToUploadRepository;
        _wallboxFirmwareToUploadRepository = wallboxFirmwareToUploadRepository;
        _wallboxVersionMaintenanceRepository = wallboxVersionMaintenanceRepository;
        _secureStorageHelper = secureStorageHelper;
    }

    #endregion
    #region Methods
    /// <summary>
    /// Entry point that awaits its steps in sequence. The version test is an ordinal string
    /// comparison, so a recorded "1.4" against a running "1.4.0" counts as a change and triggers
    /// the full pass, while equal strings skip it.
    /// </summary>
    public async Task Migrate()
    {
        // Memorizziamo l'environment con il quale viene eseguita l'applicazione
        await ManageEnvironmentChange();

        // The migration table's own column list tells whether it exists; an empty list is treated
        // as a fresh database.
        List<Column> 
            columns = await _masterRepository.GetTableInfo("Migration");
     
        if (columns.Count > 0)
        {
            // Get the latest migration record from the database
            Migration? 
                migration = await _migrationRepository.GetLast();

            // If there is no record, then a totally new database is being created, so... create it!
            if (migration is not null)
            {
                // If the version does not match, then migrations need to be done, so... do them!
                if (_appVersion != migration.Version)
                {
                    // Versions differ, so every table is initialised and checked, and a new record
                    // with the running version is written at the end.
                    await StartMigrationAsync();
                }                    
            }
            else
            {
                // The table exists but holds no record, so the pass runs and ends by writing the
                // first one.
                await StartMigrationAsync();
            }
        }
        else
        {
            // No columns were reported for the migration table, so the whole schema is set up from
            // the mappings.
            await StartMigrationAsync();
        }
    }
    /// <summary>
    /// The current environment is saved whether or not a wipe happened, so the next start compares
    /// against this run's value.
    /// </summary>
    private async Task ManageEnvironmentChange()
    {
        var currentEnv = EnvHelper.GetEnvVariable;
        
        // The comparison ignores case: a saved "Test" against a current "test" keeps the data,
        // while "Test" against "Prod" clears every table.
        if (await EnvironmentChangedSinceLastRun(currentEnv))
        {
            //cancelliamo tutto se l'env è cambiato rispetto alla configurazione precedente
            //questo è da fare prima di inizializzare le tabelle
            await DeleteAllDatabaseRecordsAsync();
        }
            
        // Saved only after the wipe returns; if the wipe throws, the old value stays and the next
        // start compares against it again.
        await _secureStorageHelper.SetEnvironmentAsync(currentEnv);
    }
    
    /// <summary>
    /// Returns true only when a non-blank value was saved earlier and it differs from currentEnv
    /// regardless of case.
    /// </summary>
    private async Task<bool> EnvironmentChangedSinceLastRun(string currentEnv)
    {
        var savedEnv = await _secureStorageHelper.GetEnvironmentAsync();
        
        if (string.IsNullOrWhiteSpace(savedEnv))
        {
            return false; // Nessun valore salvato (prima esecuzione)
        }
            
        return !savedEnv.Equals(currentEnv, StringComparison.InvariantCultureIgnoreCase);
    }
    /// <summary>
    /// Clears all seventeen model tables one after another, the migration records included; the
    /// master repository is not part of the list.
    /// </summary>
    private async Task DeleteAllDatabaseRecordsAsync()
    {
        await _attributeRepository.TryDeleteAllAsync();
        await _deviceProfileRepository.TryDeleteAllAsync();
        await _firmwareRepository.TryDeleteAllAsync();
        await _migrationRepository.TryDeleteAllAsync();
        await _userRepository.TryDeleteAllAsync();
        await _userWallboxRepository.TryDeleteAllAsync();
        await _wallboxRepository.TryDeleteAllAsync();
        await _privacyRepository.TryDeleteAllAsync();
        await _appConfigurationRepository.TryDeleteAllAsync();
        await _otaConfigurationRepository.TryDeleteAllAsync();
        await _networkMaintenanceRepository.TryDeleteAllAsync();
        await _wallboxMaintenanceRepository.TryDeleteAllAsync();
        await _networkRegistryToUploadRepository.TryDeleteAllAsync();
        await _wallboxToUploadRepository.TryDeleteAllAsync();
        await _wallboxFirmwareToUploadRepository.TryDeleteAllAsync();
        await _updateableFirmwaresRepository.TryDeleteAllAsync();
        await _wallboxVersionMaintenanceRepository.TryDeleteAllAsync();
    }
    /// <summary>
    /// Init for every repository comes first, so each table exists before its columns are read. The
    /// version record is written last, so if an exception escapes any earlier step no record is
    /// written and the next start runs the pass again. DatabaseIntegrityException is handled inside
    /// VerifyIntegrity, so a table dropped and rebuilt there does not stop the record from being
    /// written.
    /// </summary>
    private async Task StartMigrationAsync()
    {
        await _attributeRepository.Init();
        await _deviceProfileRepository.Init();
        await _firmwareRepository.Init();
        await _migrationRepository.Init();
        await _userRepository.Init();
        await _userWallboxRepository.Init();
        await _wallboxRepository.Init();
        await _privacyRepository.Init();
        await _appConfigurationRepository.Init();
        await _otaConfigurationRepository.Init();
        await _networkMaintenanceRepository.Init();
        await _wallboxMaintenanceRepository.Init();
        await _networkRegistryToUploadRepository.Init();
        await _wallboxToUploadRepository.Init();
        await _wallboxFirmwareToUploadRepository.Init();
        await _updateableFirmwaresRepository.Init();
        await _wallboxVersionMaintenanceRepository.Init();

        //migrations/integritycheck
        await VerifyIntegrity<Attribute>();
        // Must name the same seventeen models as the Init list above and the dispatchers below.
        await VerifyIntegrity<DeviceProfile>();
        await VerifyIntegrity<Firmware>();
        await VerifyIntegrity<Migration>();
        await VerifyIntegrity<User>();
        await VerifyIntegrity<UserWallbox>();
        await VerifyIntegrity<Wallbox>();

        await VerifyIntegrity<Privacy>();
        await VerifyIntegrity<AppConfiguration>();
        await VerifyIntegrity<OtaConfiguration>();
        await VerifyIntegrity<NetworkMaintenance>();
        await VerifyIntegrity<WallboxMaintenance>();
        await VerifyIntegrity<NetworkRegistryToUpload>();
        await VerifyIntegrity<WallboxToUpload>();
        await VerifyIntegrity<WallboxFirmwareToUpload>();
        await VerifyIntegrity<UpdateableFirmwares>();
        await VerifyIntegrity<WallboxVersionMaintenance>();

        // Add a migration record for future runs.
        await _migrationRepository.InsertAsync(new(){Version=_appVersion});
    }
    /// <summary>
    /// Checks T's table against its mapping. Only DatabaseIntegrityException is caught: a null
    /// mapping or a fatal type mismatch drops the table and initialises it anew. Unknown columns
    /// and the unique-index cases go through RecreateTableWithData instead. Any other exception
    /// propagates out to Migrate.
    /// </summary>
    private async Task VerifyIntegrity<T>()
        where T :
        IAmAModel
        {
            try
            {

                // Null when T is missing from GetMapping's list.
                TableMapping? mapping = await GetMapping<T>();

                if (mapping is null)
                    throw new DatabaseIntegrityException();

                // Read once; if a rebuild happens inside the loop, later iterations still see the
                // column list from before it.
                var info = await _masterRepository.GetTableInfo(mapping.TableName);

                // Only columns present in the database are walked, so a mapped column that the
                // table lacks is not seen by this loop.
                foreach (var column in info)
                {
                    // Names are matched with ordinal, case-sensitive equality.
                    var mappingColumn = mapping.Columns.FirstOrDefault(x => x.Name == column.Name);
                    if (mappingColumn is not null)
                    {
                        // The type the library would declare for this mapped column, to compare
                        // with the declared type SQLite reports.
                        var type = SQLite.Orm.SqlType(mappingColumn, true, true);
                        if (type != column.Type)
                        {
                            // Only one mismatch is fatal: the table declares bigint and the
                            // mapping yields anything but bigint or datetime. Table bigint with
                            // mapping integer throws and the table is dropped; table varchar with
                            // mapping integer is tolerated; table bigint with mapping datetime is
                            // tolerated. The test is case-sensitive, so "BIGINT" does not count as
                            // bigint.
                            if (column.Type == "bigint" && type != "datetime")
                            {
                                throw new DatabaseIntegrityException($"Column {column.Name} with type {type} should be {column.Type}");
                            }
                        }
                        // The attribute check runs only for columns whose mapping carries a unique
                        // index.
                        if (mappingColumn.Indices.Any(s=>s.Unique))
                        {
                            // Single throws InvalidOperationException unless exactly one public
                            // property of T has the column's name, and that exception is not
                            // caught below.
                            var cfgs = typeof(T).GetProperties()
                                        .Single(s => s.Name == column.Name).GetCustomAttributes(true);

                            // Each qualifying attribute triggers its own rebuild, so a column
                            // carrying two of them can rebuild the table twice.
                            foreach(var cfg in cfgs)
                            {
                                // UniqueAttribute is tested first, so the else-if branch only sees
                                // other IndexedAttribute instances.
                                var unique = cfg as UniqueAttribute;
                                var indexed = cfg as IndexedAttribute;
                                if (unique is not null)
                                {
                                    await this.RecreateTableWithData<T>();
                                }
                                else if (indexed is not null)
                                {
                                    // An index attribute already flagged unique needs no rebuild;
                                    // one without the flag on this column leads to a rebuild.
                                    if (indexed.Unique is true)
                                        continue;

                                    await this.RecreateTableWithData<T>();
                                }
                            }
                        }                        
                    }
                    else
                    {
                        // The table has a column the mapping does not know, so it is rebuilt
                        // through its repository.
                        await this.RecreateTableWithData<T>();
                    }
                }
            }
            catch(DatabaseIntegrityException ex)
            {
                // The method name and the exception are passed as structured message arguments,
                // not as the logger's exception parameter.
                _logger.LogError("{@Method} {@Exception}", nameof(VerifyIntegrity), ex);
                // Drops the table and creates it empty from the mapping, so the rows it held are
                // lost.
                await DeleteAndInitTable<T>();
            }
        }

    /// <summary>
    /// Each branch is a plain type equality, so at most one matches. A T not in the list does
    /// nothing and returns normally, and T is unconstrained here.
    /// </summary>
    private async Task DeleteAndInitTable<T>()
    {
        if (typeof(T) == typeof(User))
        {
            await _userRepository.DeleteTable();
            await _userRepository.Init();
        }
        if (typeof(T) == typeof(Attribute))
        {
            await _attributeRepository.DeleteTable();
            await _attributeRepository.Init();
        }
        if (typeof(T) == typeof(Migration))
        {
            await _migrationRepository.DeleteTable();
            await _migrationRepository.Init();
        }
        if (typeof(T) == typeof(Wallbox))
        {
            await _wallboxRepository.DeleteTable();
            await _wallboxRepository.Init();
        }
        if (typeof(T) == typeof(Firmware))
        {
            await _firmwareRepository.DeleteTable();
            await _firmwareRepository.Init();
        }
        if (typeof(T) == typeof(UserWallbox))
        {
            await _userWallboxRepository.DeleteTable();
            await _userWallboxRepository.Init();
        }
        if (typeof(T) == typeof(DeviceProfile))
        {
            await _deviceProfileRepository.DeleteTable();
            await _deviceProfileRepository.Init();
        }

        if (typeof(T) == typeof(Privacy))
        {
            await _privacyRepository.DeleteTable();
            await _privacyRepository.Init();
        }
        if (typeof(T) == typeof(AppConfiguration))
        {
            await _appConfigurationRepository.DeleteTable();
            await _appConfigurationRepository.Init();
        }
        if (typeof(T) == typeof(OtaConfiguration))
        {
            await _otaConfigurationRepository.DeleteTable();
            await _otaConfigurationRepository.Init();
        }
        if (typeof(T) == typeof(NetworkMaintenance))
        {
            await _networkMaintenanceRepository.DeleteTable();
            await _networkMaintenanceRepository.Init();
        }
        if (typeof(T) == typeof(WallboxMaintenance))
        {
            await _wallboxMaintenanceRepository.DeleteTable();
            await _wallboxMaintenanceRepository.Init();
        }

        if (typeof(T) == typeof(NetworkRegistryToUpload))
        {
            await _networkRegistryToUploadRepository.DeleteTable();
            await _networkRegistryToUploadRepository.Init();
        }
        if (typeof(T) == typeof(WallboxToUpload))
        {
            await _wallboxToUploadRepository.DeleteTable();
            await _wallboxToUploadRepository.Init();
        }
        if (typeof(T) == typeof(WallboxFirmwareToUpload))
        {
            await _wallboxFirmwareToUploadRepository.DeleteTable();
            await _wallboxFirmwareToUploadRepository.Init();
        }
        if (typeof(T) == typeof(UpdateableFirmwares))
        {
            await _updateableFirmwaresRepository.DeleteTable();
            await _updateableFirmwaresRepository.Init();
        }
        if (typeof(T) == typeof(WallboxVersionMaintenance))
        {
            await _wallboxVersionMaintenanceRepository.DeleteTable();
            await _wallboxVersionMaintenanceRepository.Init();
        }

    }
    /// <summary>
    /// Same dispatch as DeleteAndInitTable, with each repository doing its own rebuild; an unlisted
    /// T is a silent no-op.
    /// </summary>
    private async Task RecreateTableWithData<T>()
    {
        if (typeof(T) == typeof(User))
        {
            await _userRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(Attribute))
        {
            await _attributeRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(Migration))
        {
            await _migrationRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(Wallbox))
        {
            await _wallboxRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(Firmware))
        {
            await _firmwareRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(UserWallbox))
        {
            await _userWallboxRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(DeviceProfile))
        {
            await _deviceProfileRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(Privacy))
        {
            await _privacyRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(AppConfiguration))
        {
            await _appConfigurationRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(OtaConfiguration))
        {
            await _otaConfigurationRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(NetworkMaintenance))
        {
            await _networkMaintenanceRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(WallboxMaintenance))
        {
            await _wallboxMaintenanceRepository.RecreateTableWithData();
        }

        if (typeof(T) == typeof(NetworkRegistryToUpload))
        {
            await _networkRegistryToUploadRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(WallboxToUpload))
        {
            await _wallboxToUploadRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(WallboxFirmwareToUpload))
        {
            await _wallboxFirmwareToUploadRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(UpdateableFirmwares))
        {
            await _updateableFirmwaresRepository.RecreateTableWithData();
        }
        if (typeof(T) == typeof(WallboxVersionMaintenance))
        {
            await _wallboxVersionMaintenanceRepository.RecreateTableWithData();
        }
    }
    /// <summary>
    /// Unlike the two dispatchers above, the result is returned: a T absent from this list yields
    /// null, which VerifyIntegrity treats as an integrity failure. Adding a model needs a branch
    /// here and in both dispatchers, besides the clear, Init and check lists.
    /// </summary>
    private async Task<TableMapping?> GetMapping<T>()
    {
        // Stays null when no branch matches.
        TableMapping? mapping = null;

        if (typeof(T) == typeof(User))
        {
            mapping = await _userRepository.GetMapping();
        }
        if (typeof(T) == typeof(Attribute))
        {
            mapping = await _attributeRepository.GetMapping();
        }
        if (typeof(T) == typeof(Migration))
        {
            mapping = await _migrationRepository.GetMapping();
        }
        if (typeof(T) == typeof(Wallbox))
        {
            mapping = await _wallboxRepository.GetMapping();
        }
        if (typeof(T) == typeof(UserWallbox))
        {
            mapping = await _userWallboxRepository.GetMapping();
        }
        if (typeof(T) == typeof(Firmware))
        {
            mapping = await _firmwareRepository.GetMapping();
        }
        if (typeof(T) == typeof(DeviceProfile))
        {
            mapping = await _deviceProfileRepository.GetMapping();
        }
        if (typeof(T) == typeof(Privacy))
        {
            mapping = await _privacyRepository.GetMapping();
        }
        if (typeof(T) == typeof(AppConfiguration))
        {
            mapping = await _appConfigurationRepository.GetMapping();
        }
        if (typeof(T) == typeof(OtaConfiguration))
        {
            mapping = await _otaConfigurationRepository.GetMapping();
        }
        if (typeof(T) == typeof(NetworkMaintenance))
        {
            mapping = await _networkMaintenanceRepository.GetMapping();
        }
        if (typeof(T) == typeof(WallboxMaintenance))
        {
            mapping = await _wallboxMaintenanceRepository.GetMapping();
        }
        if (typeof(T) == typeof(NetworkRegistryToUpload))
        {
            mapping = await _networkRegistryToUploadRepository.GetMapping();
        }
        if (typeof(T) == typeof(WallboxToUpload))
        {
            mapping = await _wallboxToUploadRepository.GetMapping();
        }
        if (typeof(T) == typeof(WallboxFirmwareToUpload))
        {
            mapping = await _wallboxFirmwareToUploadRepository.GetMapping();
        }
        if (typeof(T) == typeof(UpdateableFirmwares))
        {
            mapping = await _updateableFirmwaresRepository.GetMapping();
        }
        if (typeof(T) == typeof(WallboxVersionMaintenance))
        {
            mapping = await _wallboxVersionMaintenanceRepository.GetMapping();
        }
        
        return mapping;
    }
    #endregion
}
