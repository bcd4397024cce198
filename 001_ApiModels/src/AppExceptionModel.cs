/*
 * Carries a caught Exception together with the method name, free notes, and the platform, app
 * version and OS version strings.
 */
using System;

namespace ApiModels
{
    public class AppExceptionModel
    {
        public Exception Exception { get; set; }
        public string MethodName { get; set; }
        public string Notes { get; set; }
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        public string OSVersion { get; set; }
    }
}
