// Stand-in for the Plugin.Permissions library (not served by NuGet here): the permission classes
// passed as type arguments (each names one Permission).
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera) { }
    }

    public class MicrophonePermission : BasePermission
    {
        public MicrophonePermission() : base(Permission.Microphone) { }
    }

    public class SpeechPermission : BasePermission
    {
        public SpeechPermission() : base(Permission.Speech) { }
    }
}
