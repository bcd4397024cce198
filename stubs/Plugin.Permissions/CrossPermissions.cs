// Stand-in for the Plugin.Permissions library (not served by NuGet here): CrossPermissions.Current
// keeps each permission's status (Unknown until asked). A request for a permission that is not
// Granted asks the host (phone) through the PromptHandler hook and stores its answer; with no
// handler set the request is Denied. SetStatus lets the host change a status directly (e.g. the
// user changed it in the system settings).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly Dictionary<Permission, PermissionStatus> Statuses = new Dictionary<Permission, PermissionStatus>();
        static readonly HashSet<Permission> DeniedOnce = new HashSet<Permission>();

        public static IPermissions Current { get; set; } = new SimulatedPermissions();

        // Device hook: the system permission prompt; returns the user's answer.
        public static Func<Permission, Task<PermissionStatus>> PromptHandler { get; set; }

        // Device hook: current stored status of a permission.
        public static PermissionStatus GetStatus(Permission permission)
        {
            lock (Statuses)
                return Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown;
        }

        // Device hook: set a permission's status without a prompt.
        public static void SetStatus(Permission permission, PermissionStatus status)
        {
            lock (Statuses)
            {
                Statuses[permission] = status;
                if (status == PermissionStatus.Denied)
                    DeniedOnce.Add(permission);
            }
        }

        class SimulatedPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            {
                return Task.FromResult(GetStatus(new T().Permission));
            }

            public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            {
                var permission = new T().Permission;
                var status = GetStatus(permission);
                if (status == PermissionStatus.Granted)
                    return status;
                var handler = PromptHandler;
                status = handler == null ? PermissionStatus.Denied : await handler(permission).ConfigureAwait(false);
                SetStatus(permission, status);
                return status;
            }

            // True after the user has denied the permission at least once (Android behaviour).
            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
            {
                lock (Statuses)
                    return Task.FromResult(DeniedOnce.Contains(permission) && GetStatus(permission) != PermissionStatus.Granted);
            }
        }
    }
}
