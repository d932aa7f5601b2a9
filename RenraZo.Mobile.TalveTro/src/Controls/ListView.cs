/*
 * Extends the Xamarin.Forms list with three bindable commands, which are raised from the list's
 * own ItemTapped, ItemAppearing and ItemDisappearing events. The constructor takes the caching
 * strategy and subscribes the handlers. Each handler does nothing for a null item, a null command
 * or a CanExecute of false. Both CanExecute and Execute receive the whole event args object rather
 * than the item, so bound commands must expect ItemTappedEventArgs or ItemVisibilityEventArgs.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Controls
{
    /// <summary>
    /// ListViewWithExtraCommands 
    /// </summary>
    public class ListView : global::Xamarin.Forms.ListView
    {
        /// <summary>
        /// All three commands default to null, so each event is ignored until a command is bound.
        /// </summary>
        public static readonly BindableProperty
            TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(ListView), null, BindingMode.Default);
        public static readonly BindableProperty
            ItemAppearingCommandProperty = BindableProperty.Create(nameof(ItemAppearingCommand), typeof(ICommand), typeof(ListView), null, BindingMode.Default);
        public static readonly BindableProperty
            ItemDisappearingCommandProperty = BindableProperty.Create(nameof(ItemDisappearingCommand), typeof(ICommand), typeof(ListView), null, BindingMode.Default);

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
         
        public ICommand ItemAppearingCommand
        {
            get => (ICommand)GetValue(ItemAppearingCommandProperty);
            set => SetValue(ItemAppearingCommandProperty, value);
        }

        public ICommand ItemDisappearingCommand
        {
            get => (ICommand)GetValue(ItemDisappearingCommandProperty);
            set => SetValue(ItemDisappearingCommandProperty, value);
        }

        public ListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            ItemTapped += OnItemTapped;
            ItemAppearing += OnItemAppearing;
            ItemDisappearing += OnItemDisappearing;

        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null
                && TapCommand != null && TapCommand.CanExecute(e))
            {
                TapCommand.Execute(e);
                // Selection is cleared only after the command has run, which leaves no row
                // highlighted. When the command is skipped, the tapped item stays selected.
                SelectedItem = null;
            }
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item != null
                && ItemAppearingCommand != null && ItemAppearingCommand.CanExecute(e))
            {
                ItemAppearingCommand.Execute(e);
            }
        }

        private void OnItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item != null
                && ItemDisappearingCommand != null && ItemDisappearingCommand.CanExecute(e))
            {
                ItemDisappearingCommand.Execute(e);
            }
        }

    }
}
