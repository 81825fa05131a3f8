/*
 * Selects App or B2C. App is 0, so it is the default when unset.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public enum PrivacyComponentContract
{
    App,
    B2C
}
