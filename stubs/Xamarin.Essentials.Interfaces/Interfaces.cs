// Stands in for Xamarin.Essentials.Interfaces: the injected interfaces the app uses, each with an implementation over the Xamarin.Essentials statics.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Each interface here carries only the members listed. The real package's interfaces mirror
    /// the whole matching Xamarin.Essentials class; IDeviceInfo, for example, also has Model and
    /// VersionString.
    /// </summary>
    public interface IBrowser
    {
        Task OpenAsync(string uri, BrowserLaunchMode launchMode);

        Task OpenAsync(Uri uri, BrowserLaunchMode launchMode);
    }

    public interface IClipboard
    {
        Task SetTextAsync(string text);
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
    }

    public interface IFlashlight
    {
        Task TurnOnAsync();

        Task TurnOffAsync();
    }

    public interface IPhoneDialer
    {
        void Open(string number);
    }

    public interface IVersionTracking
    {
        string CurrentVersion { get; }
    }

    public class BrowserImplementation : IBrowser
    {
        public Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Browser.OpenAsync(uri, launchMode);

        public Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Browser.OpenAsync(uri, launchMode);
    }

    public class ClipboardImplementation : IClipboard
    {
        public Task SetTextAsync(string text) => Clipboard.SetTextAsync(text);
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public DevicePlatform Platform => DeviceInfo.Platform;
    }

    public class FlashlightImplementation : IFlashlight
    {
        public Task TurnOnAsync() => Flashlight.TurnOnAsync();

        public Task TurnOffAsync() => Flashlight.TurnOffAsync();
    }

    public class PhoneDialerImplementation : IPhoneDialer
    {
        public void Open(string number) => PhoneDialer.Open(number);
    }

    public class VersionTrackingImplementation : IVersionTracking
    {
        public string CurrentVersion => VersionTracking.CurrentVersion;
    }
}
