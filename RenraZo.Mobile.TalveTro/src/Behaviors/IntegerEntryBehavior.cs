/*
 * Hooks TextChanged on attach and unhooks it on detach; the handler puts the previous text back
 * whenever the new text holds a non-digit.
 */
using System.Linq;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Behaviors
{
    /// <summary>
    /// Keeps an entry to digits: a change that brings in anything else is undone.
    /// </summary>
    public class IntegerEntryBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty text passes, so clearing works; typing "a" after "12" restores "12", and that
            // restore raises TextChanged again with digits only, which passes.
            if (!string.IsNullOrEmpty(args.NewTextValue) && !args.NewTextValue.All(char.IsDigit))
                ((Entry)sender).Text = args.OldTextValue;
        }
    }
}
