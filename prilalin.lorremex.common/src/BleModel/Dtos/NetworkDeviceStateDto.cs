/*
 * Observable record of one network interface's reported state, with every field held as text so
 * bound views refresh when any field is reassigned. It is filled property by property after the
 * parameterless constructor, or all at once through the full constructor. ToString condenses
 * whatever is set into one line.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.BleModel.Dtos
{
    public partial class NetworkDeviceStateDto : ObservableObject
    {
        [ObservableProperty]
        private string _deviceId;

        [ObservableProperty]
        private string _type;

        [ObservableProperty]
        private string _function;

        [ObservableProperty]
        private string _state;

        [ObservableProperty]
        private string _ipAddress;

        [ObservableProperty]
        private string _gateway;

        [ObservableProperty]
        private string _networkMask;

        [ObservableProperty]
        private string _dns1;

        [ObservableProperty]
        private string _dns2;

        [ObservableProperty]
        private string _additional;

        [ObservableProperty]
        private string _error;

        /// <summary>
        /// Every field stays null until its property is set.
        /// </summary>
        public NetworkDeviceStateDto()
        { }

        /// <summary>
        /// Assigns through the generated properties, so each value takes the same change
        /// notification path as a later update.
        /// </summary>
        public NetworkDeviceStateDto(
            string deviceId,
            string type,
            string function,
            string state,
            string ipAddress,
            string gateway,
            string networkMask,
            string dns1,
            string dns2,
            string additional,
            string error)
        {
            DeviceId = deviceId;
            Type = type;
            Function = function;
            State = state;
            IpAddress = ipAddress;
            Gateway = gateway;
            NetworkMask = networkMask;
            Dns1 = dns1;
            Dns2 = dns2;
            Additional = additional;
            Error = error;
        }

        /// <summary>
        /// Appends "Name: value; " for each property that is neither null nor empty, in declaration
        /// order. With only DeviceId "wlan0" and State "up" set, it returns "DeviceId: wlan0;
        /// State: up; " with the trailing space included. With nothing set, it returns an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            string info = "";
            if (!string.IsNullOrEmpty(DeviceId))
            {
                info += $"DeviceId: {DeviceId}; ";
            }
            if (!string.IsNullOrEmpty(Type))
            {
                info += $"Type: {Type}; ";
            }
            if (!string.IsNullOrEmpty(Function))
            {
                info += $"Function: {Function}; ";
            }
            if (!string.IsNullOrEmpty(State))
            {
                info += $"State: {State}; ";
            }
            if (!string.IsNullOrEmpty(IpAddress))
            {
                info += $"IpAddress: {IpAddress}; ";
            }
            if (!string.IsNullOrEmpty(Gateway))
            {
                info += $"Gateway: {Gateway}; ";
            }
            if (!string.IsNullOrEmpty(NetworkMask))
            {
                info += $"NetworkMask: {NetworkMask}; ";
            }
            if (!string.IsNullOrEmpty(Dns1))
            {
                info += $"Dns1: {Dns1}; ";
            }
            if (!string.IsNullOrEmpty(Dns2))
            {
                info += $"Dns2: {Dns2}; ";
            }
            if (!string.IsNullOrEmpty(Additional))
            {
                info += $"Additional: {Additional}; ";
            }
            if (!string.IsNullOrEmpty(Error))
            {
                info += $"Error: {Error}; ";
            }
            return info;
        }
    }
}
