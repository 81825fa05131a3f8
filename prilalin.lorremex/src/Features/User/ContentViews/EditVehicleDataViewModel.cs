/*
 * View model for a popup that creates a vehicle or edits an existing vehicle's name and battery
 * kWh. OnNavigatedTo loads an optional VehicleDto into Vehicle, Name and Kwh. SaveAsync checks
 * connectivity, validates the input, and then either closes unchanged, creates a vehicle or
 * updates one through IVehicleService. Every path closes the popup with Vehicle as its result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.User.ContentViews;
public partial class EditVehicleDataViewModel : BasePopupViewModel
{
   [ObservableProperty]
   private VehicleDto? _vehicle;

   [ObservableProperty]
   private string _name;

   [ObservableProperty]
   private long _kwh;

   private readonly IVehicleService _vehicleService;

   public EditVehicleDataViewModel(IVehicleService vehicleService) : base(default)
   {
      _vehicleService = vehicleService;
   }

   [RelayCommand(AllowConcurrentExecutions = false)]
   private async Task BackAsync() 
      => await NavigateBack();

   /// <summary>
   /// Backing out returns Vehicle as loaded, or null if none was passed, not the edited Name and
   /// Kwh.
   /// </summary>
   public override async Task NavigateBack()
      => await Popup.CloseAsync(Vehicle);

   [RelayCommand(AllowConcurrentExecutions = false)]
   private async Task SaveAsync()
   {
      // Connectivity is checked before validation, so offline users see only the internet warning.
      if (IsOffline)
      {
         await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
         return;
      }
      await InnerSaveCommand();
   }

   public override async Task OnNavigatedTo(object? parameters)
   {
      if (parameters != null)
      {
         var paremeter = (VehicleDto?)parameters;

         // The popup keeps the result of CreateDeepCopy, and later edits change that object.
         Vehicle = paremeter.CreateDeepCopy();

         if (paremeter != null)
         {
            Name = paremeter.Attributes.Name;
            Kwh = paremeter.Attributes.Kwh;
         }
      }
   }

   private async Task InnerSaveCommand()
   {
      try
      {
         // An empty name shows VehicleNameRequired, a battery of 0 kWh or less VehicleKWhRequired.
         var brokenRule = UserRules.VehicleBrokenRule(Name, Kwh);
         if (brokenRule != null)
         {
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance[brokenRule], Localizator.Instance["Ok"]);
            return;
         }
         // If nothing changed, the popup closes without a service call. Names compare ignoring
         // case, so renaming "Car" to "car" counts as unchanged.
         if (
             Vehicle != null &&
             Name.Equals(Vehicle.Attributes.Name, StringComparison.InvariantCultureIgnoreCase) &&
             Kwh == Vehicle.Attributes.Kwh
             )
         {
            await Popup.CloseAsync(Vehicle);
            return;
         }

         IsBusy = true;
         var isUpdate = false;
         // When updating, vehicle and Vehicle are the same reference, so the assignments below
         // also change Vehicle.Attributes, which UpdateVehicleAsync sends.
         var vehicle = Vehicle;
         if (vehicle == null)
         {
            vehicle = new VehicleDto() { Attributes = new VehicleAttributesDto() };
         }
         else
         {
            isUpdate = true;
         }
         vehicle.Attributes.Name = Name;
         vehicle.Attributes.Kwh = Kwh;

         if (!isUpdate)
         {
            // The vehicle returned by the service replaces Vehicle and becomes the popup result.
            Vehicle = await _vehicleService.CreateVehicleAsync(vehicle.Attributes);
         }
         else
         {
            await _vehicleService.UpdateVehicleAsync(Vehicle.Uid, Vehicle.Attributes);
            await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ChangesWillBeAppliedInNextSession"], Localizator.Instance["Ok"]);
         }

         await Popup.CloseAsync(Vehicle);
      }
      catch (Exception ex)
      {
         await ManageExceptionAsync(ex);
      }
      finally
      {
         // IsBusy is reset whether saving succeeds, fails or returns early.
         IsBusy = false;
      }
   }
}
