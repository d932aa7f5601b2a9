/*
 * Checks whether strong biometrics can be used, and runs the AndroidX biometric prompt.
 * Authenticate needs the current activity to be a FragmentActivity and builds the prompt on that
 * activity's UI thread. The nested callback then completes the shared TaskCompletionSource with
 * Valid, Fallback, Canceled or Failed. The caller awaits that task.
 */
using System.Threading.Tasks;
using Android.App;
using AndroidX.Biometric;
using AndroidX.Fragment.App;
using Plugin.CurrentActivity;
using RenraZo.Mobile.TalveTro.Services.Authentication;

namespace TalveTro.Droid.Services.Authentication
{
    /// <summary>
    /// Fingerprint when the phone has one enrolled, a PIN otherwise; Authenticate shows the phone's
    /// biometric prompt over the current screen.
    /// </summary>
    public class LocalAuthenticationService : ILocalAuthenticationService
    {
        public LocalAuthenticationType GetLocalAuthType()
        {
            // Any answer other than success, such as no hardware or nothing enrolled, gives Pin.
            var canAuthenticate = BiometricManager.From(Application.Context).CanAuthenticate(BiometricManager.Authenticators.BiometricStrong);
            return canAuthenticate == BiometricManager.BiometricSuccess ? LocalAuthenticationType.TouchId : LocalAuthenticationType.Pin;
        }

        public Task<AuthenticationStatus> Authenticate()
        {
            // BiometricPrompt needs a FragmentActivity. With none current, the task fails at once
            // and no prompt is shown.
            if (!(CrossCurrentActivity.Current.Activity is FragmentActivity activity))
            {
                return Task.FromResult(AuthenticationStatus.Failed);
            }

            // Continuations run asynchronously, so awaiting code doesn't resume inside the
            // biometric callback on the UI thread.
            var result = new TaskCompletionSource<AuthenticationStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The prompt is created and shown on the UI thread. The returned task completes later,
            // from the callback.
            activity.RunOnUiThread(() =>
            {
                var promptInfo = new BiometricPrompt.PromptInfo.Builder()
                    .SetTitle("Unlock with your fingerprint")
                    .SetNegativeButtonText("Use PIN")
                    .Build();
                // The negative button labelled here is what reports ErrorNegativeButton, which the
                // callback turns into Fallback.
                new BiometricPrompt(activity, new Callback(result)).Authenticate(promptInfo);
            });
            return result.Task;
        }

        /// <summary>
        /// A finger that doesn't match leaves the prompt open for another try, as on a phone.
        /// </summary>
        private sealed class Callback : BiometricPrompt.AuthenticationCallback
        {
            private readonly TaskCompletionSource<AuthenticationStatus> _result;

            public Callback(TaskCompletionSource<AuthenticationStatus> result)
            {
                _result = result;
            }

            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
            {
                // TrySetResult keeps the first outcome, so any later callback on the same prompt
                // is ignored.
                _result.TrySetResult(AuthenticationStatus.Valid);
            }

            public override void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
            {
                // Tapping "Use PIN" gives Fallback. User or system cancellation gives Canceled.
                // Every other error code, such as a lockout, falls through to Failed.
                _result.TrySetResult(errorCode switch
                {
                    BiometricPrompt.ErrorNegativeButton => AuthenticationStatus.Fallback,
                    BiometricPrompt.ErrorUserCanceled or BiometricPrompt.ErrorCanceled => AuthenticationStatus.Canceled,
                    _ => AuthenticationStatus.Failed,
                });
            }
        }
    }
}
