/*
 * Privacy scopes: App is 0 and B2C is 1, and Prilalin is another name for App.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace prilalin.lorremex.common.Requests
{
    public enum PrivacyComponent
    {
        App,
        B2C,
        Prilalin = App,
    }
}
