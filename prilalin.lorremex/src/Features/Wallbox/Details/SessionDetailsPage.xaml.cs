/*
 * Code-behind for the session details page; it takes its view model by constructor injection and
 * binds the page to it.
 */
using prilalin.lorremex.Components;
using Microsoft.Extensions.Logging;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using prilalin.lorremex.common;
using prilalin.lorremex.services;

namespace prilalin.lorremex.Features.Wallbox.Details
{
    public partial class SessionDetailsPage : BasePage
    {
        public SessionDetailsPage(SessionDetailsViewModel vm)
        {
            // The binding context is set before InitializeComponent so XAML bindings resolve
            // against the view model as soon as they are created.
            BindingContext = vm;

            InitializeComponent();
        }
    }
}
