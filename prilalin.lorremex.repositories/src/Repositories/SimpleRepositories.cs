using prilalin.lorremex.repositories.Models;

namespace prilalin.lorremex.repositories;

public interface IPrivacyRepository : IRepository<Privacy>
{
}

public class PrivacyRepository : BaseRepository<Privacy>, IPrivacyRepository
{
}

/// <summary>
/// Holds one row, rewritten on each download.
/// </summary>
public interface IAppConfigurationRepository : IRepository<AppConfiguration>
{
}

public class AppConfigurationRepository : BaseRepository<AppConfiguration>, IAppConfigurationRepository
{
}

/// <summary>
/// Holds one row, rewritten on each download.
/// </summary>
public interface IOtaConfigurationRepository : IRepository<OtaConfiguration>
{
}

public class OtaConfigurationRepository : BaseRepository<OtaConfiguration>, IOtaConfigurationRepository
{
}
