// Stands in for Plugin.Permissions: the phone's answers come from the device host through DevicePermissions.Ask.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera }

    public enum PermissionStatus { Denied, Disabled, Granted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Abstractions.Permission.Camera)
        {
        }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current => DevicePermissions.Instance;
    }

    /// <summary>
    /// The phone's permission state. A request is put to Ask (the device host's user) unless the permission
    /// is granted already or was refused for good: Ask answers Granted, Denied (may be asked again) or
    /// Disabled (refused with "don't ask again"). Without a host, every request is refused.
    /// </summary>
    public class DevicePermissions : IPermissions
    {
        public static DevicePermissions Instance { get; } = new DevicePermissions();

        public Func<Permission, Task<PermissionStatus>> Ask { get; set; } = _ => Task.FromResult(PermissionStatus.Denied);

        /// <summary>The last answer per permission; a missing entry means never asked.</summary>
        public ConcurrentDictionary<Permission, PermissionStatus> Answers { get; } = new ConcurrentDictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(IsGranted(new T().Permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var permission = new T().Permission;
            if (IsGranted(permission))
                return PermissionStatus.Granted;
            if (Answers.TryGetValue(permission, out var last) && last == PermissionStatus.Disabled)
                return PermissionStatus.Denied;
            var answer = await Ask(permission);
            Answers[permission] = answer;
            return answer == PermissionStatus.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(Answers.TryGetValue(permission, out var last) && last == PermissionStatus.Denied);
        }

        private bool IsGranted(Permission permission) =>
            Answers.TryGetValue(permission, out var last) && last == PermissionStatus.Granted;
    }
}
