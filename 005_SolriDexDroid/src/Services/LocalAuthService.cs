using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Util;
using SolriDex.Helpers;
using SolriDex.Models;

namespace SolriDex.Droid.Services
{
    /// <summary>
    /// Fingerprint sign-in through the platform FingerprintManager (API 23+). It shows no system
    /// dialog: the shared code shows its own popup (AndroidFingerprintPopupView) while the sensor
    /// listens, and closes it in the "always" callback.
    ///
    /// Contract kept here:
    /// - Every Authenticate ends exactly once, and then calls "always": after onSuccess for a
    ///   recognised finger, after onFailure for a sensor error (lockout, hardware, timeout), or
    ///   alone when Cancel stops it. A finger that is not recognised is no outcome: the sensor
    ///   keeps listening and the user may try again or close the popup.
    /// - Cancel may be called any number of times, also from inside "always"; only the first call
    ///   for a running request does anything.
    /// - Without fingerprint hardware, enrolled fingers or API 23, Authenticate ends at once with
    ///   onFailure and "always".
    /// </summary>
    public class LocalAuthService : ILocalAuth
    {
        const string Tag = "SolriDex.LocalAuth";

        readonly object _gate = new object();
        AuthenticationRequest _current;

        public LocalAuthHelper.LocalAuthType GetLocalAuthType()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return LocalAuthHelper.LocalAuthType.None;
            }

            var context = Android.App.Application.Context;
            try
            {
                var fingerprintManager = GetFingerprintManager(context);
                if (fingerprintManager != null && fingerprintManager.IsHardwareDetected && fingerprintManager.HasEnrolledFingerprints)
                {
                    return LocalAuthHelper.LocalAuthType.TouchId;
                }
            }
            catch (Exception ex)
            {
                // SecurityException without USE_FINGERPRINT, or a vendor service that fails.
                Log.Warn(Tag, $"fingerprint state unavailable: {ex.Message}");
            }

            var keyguard = context.GetSystemService(Context.KeyguardService) as KeyguardManager;
            return keyguard != null && keyguard.IsDeviceSecure
                ? LocalAuthHelper.LocalAuthType.Passcode
                : LocalAuthHelper.LocalAuthType.None;
        }

        public void Authenticate(Action onSuccess, Action onFailure, Action always)
        {
            // A request still running is ended first, so only one listens at a time.
            Cancel();

            var request = new AuthenticationRequest(this, onSuccess, onFailure, always);

            if (GetLocalAuthType() != LocalAuthHelper.LocalAuthType.TouchId)
            {
                request.Finish(AuthenticationOutcome.Failure);
                return;
            }

            lock (_gate)
            {
                _current = request;
            }

            try
            {
                // The callbacks arrive on the main looper (no handler given).
                GetFingerprintManager(Android.App.Application.Context)
                    .Authenticate(null, request.CancellationSignal, FingerprintAuthenticationFlags.None, request, null);
            }
            catch (Exception ex)
            {
                Log.Warn(Tag, $"fingerprint request failed: {ex.Message}");
                request.Finish(AuthenticationOutcome.Failure);
            }
        }

        /// <summary>
        /// Stops the running request and ends it (only "always" is called). Safe to call when
        /// nothing runs and to call again.
        /// </summary>
        public void Cancel()
        {
            AuthenticationRequest request;
            lock (_gate)
            {
                request = _current;
                _current = null;
            }

            request?.Finish(AuthenticationOutcome.Canceled);
        }

        void Forget(AuthenticationRequest request)
        {
            lock (_gate)
            {
                if (_current == request)
                {
                    _current = null;
                }
            }
        }

        static FingerprintManager GetFingerprintManager(Context context)
        {
            return context.GetSystemService(Context.FingerprintService) as FingerprintManager;
        }

        enum AuthenticationOutcome
        {
            Success,
            Failure,
            Canceled
        }

        /// <summary>
        /// One Authenticate call: its callbacks, its cancellation signal and the guard that lets it
        /// end only once (the sensor may still report an error after Cancel has ended it).
        /// </summary>
        class AuthenticationRequest : FingerprintManager.AuthenticationCallback
        {
            readonly LocalAuthService _owner;
            readonly Action _onSuccess;
            readonly Action _onFailure;
            readonly Action _always;
            int _finished;

            public AuthenticationRequest(LocalAuthService owner, Action onSuccess, Action onFailure, Action always)
            {
                _owner = owner;
                _onSuccess = onSuccess;
                _onFailure = onFailure;
                _always = always;
                CancellationSignal = new CancellationSignal();
            }

            public CancellationSignal CancellationSignal { get; }

            public override void OnAuthenticationSucceeded(FingerprintManager.AuthenticationResult result)
            {
                Finish(AuthenticationOutcome.Success);
            }

            public override void OnAuthenticationFailed()
            {
                // Not recognised: the sensor goes on listening.
            }

            public override void OnAuthenticationError(FingerprintState errorCode, Java.Lang.ICharSequence errString)
            {
                // An error is final for this request; after Cancel it is the sensor's own
                // "canceled" report and Finish ignores it.
                Finish(AuthenticationOutcome.Failure);
            }

            public void Finish(AuthenticationOutcome outcome)
            {
                if (Interlocked.Exchange(ref _finished, 1) != 0)
                {
                    return;
                }

                _owner.Forget(this);

                if (outcome != AuthenticationOutcome.Success && !CancellationSignal.IsCanceled)
                {
                    CancellationSignal.Cancel();
                }

                try
                {
                    if (outcome == AuthenticationOutcome.Success)
                    {
                        _onSuccess?.Invoke();
                    }
                    else if (outcome == AuthenticationOutcome.Failure)
                    {
                        _onFailure?.Invoke();
                    }
                }
                finally
                {
                    _always?.Invoke();
                }
            }
        }
    }
}
