/*
 * Returns a Xamarin.Forms element's existing Android renderer, or creates one with the given
 * context and attaches it so later calls reuse it.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TalveTro.Droid
{
    internal static class PlatformExtension
    {
        public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement bindable, Context context)
        {
            var renderer = Platform.GetRenderer(bindable);
            if (renderer is null)
            {
                renderer = Platform.CreateRendererWithContext(bindable, context);
                Platform.SetRenderer(bindable, renderer);
            }
            return renderer;
        }
    }
}
