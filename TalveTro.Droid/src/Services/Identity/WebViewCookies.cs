namespace TalveTro.Droid.Services.Identity
{
    /// <summary>
    /// The cookies of the app's web views. Nothing asks anything of it: the app has no web view,
    /// sign-in and sign-out run in the phone's browser.
    /// </summary>
    public interface IWebViewCookies
    {
    }

    public class WebViewCookies : IWebViewCookies
    {
    }
}
