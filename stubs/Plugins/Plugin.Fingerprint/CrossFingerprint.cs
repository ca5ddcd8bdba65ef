// Stand-in for Plugin.Fingerprint (CrossFingerprint and its Abstractions): the device has no fingerprint sensor
// unless the host or a test says so (Android.Device.FingerprintSensor/FingerprintEnrolled/FingerprintAccepted).
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new FingerprintImplementation();

        /// <summary>
        /// The body is empty and the resolver is dropped; the plugin keeps it to find the activity
        /// that hosts its prompt.
        /// </summary>
        public static void SetCurrentActivityResolver(Func<Android.App.Activity> activityResolver)
        {
        }

        sealed class FingerprintImplementation : IFingerprint
        {
            /// <summary>
            /// allowAlternativeAuthentication is ignored here.
            /// </summary>
            public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
            {
                return Task.FromResult(!Android.Device.FingerprintSensor ? FingerprintAvailability.NoSensor : !Android.Device.FingerprintEnrolled ? FingerprintAvailability.NoFingerprint : FingerprintAvailability.Available);
            }

            /// <summary>
            /// The title, the reason and the cancellation token are ignored; the plugin shows the
            /// title and reason in its prompt and answers Canceled when the token fires.
            /// </summary>
            public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken))
            {
                await Task.Yield(); // the prompt is answered after the caller goes on, as on a phone
                var availability = await GetAvailabilityAsync();
                var ok = availability == FingerprintAvailability.Available && Android.Device.FingerprintAccepted;
                return new FingerprintAuthenticationResult
                {
                    Status = availability != FingerprintAvailability.Available ? FingerprintAuthenticationResultStatus.NotAvailable : ok ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed
                };
            }
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Available = 0,
        NoImplementation = 1,
        NoApi = 2,
        NoPermission = 3,
        NoSensor = 4,
        NoFingerprint = 5,
        Unknown = 6,
        Denied = 7
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown = 0,
        Succeeded = 1,
        FallbackRequested = 2,
        Failed = 3,
        Canceled = 4,
        TooManyAttempts = 5,
        UnknownError = 6,
        NotAvailable = 7,
        Denied = 8
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default(CancellationToken));
    }
}
