/*
 * A four-box PIN entry control that passes what the user types out through bindable properties.
 * Each box's TextChanged handler moves focus to the next box when a character is typed and back to
 * the previous box when it is deleted, then rebuilds Pin by joining all four boxes. Only the
 * fourth box sets PinEntered: true when it gets text, false when it is emptied. Clear resets
 * everything for a new attempt.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinView : ContentView
    {
        /// <summary>
        /// These all use OneWayToSource, so values flow from the view out to whatever is bound, and
        /// nothing set on the bound source is pushed back into the boxes.
        /// </summary>
        public static BindableProperty Pin1Property = BindableProperty.Create(nameof(Pin1),typeof(string),typeof(PinView), null, BindingMode.OneWayToSource);
        public static BindableProperty Pin2Property = BindableProperty.Create(nameof(Pin2), typeof(string),typeof(PinView), null, BindingMode.OneWayToSource);
        public static BindableProperty Pin3Property = BindableProperty.Create(nameof(Pin3), typeof(string),typeof(PinView), null, BindingMode.OneWayToSource);
        public static BindableProperty Pin4Property = BindableProperty.Create(nameof(Pin4), typeof(string),typeof(PinView), null, BindingMode.OneWayToSource);
        public static BindableProperty PinProperty = BindableProperty.Create(nameof(Pin), typeof(string),typeof(PinView), null, BindingMode.OneWayToSource);

        public static BindableProperty PinEnteredProperty = BindableProperty.Create(nameof(PinEntered), typeof(bool), typeof(PinView), null, BindingMode.OneWayToSource);

        public static BindableProperty PinCommandProperty = BindableProperty.Create(nameof(PinCommand), typeof(Command), typeof(PinView), null, BindingMode.OneWayToSource);

        public string Pin1
        {
            get { return (string)GetValue(Pin1Property); }
            set { SetValue(Pin1Property, value); }
        }
        
        public string Pin2
        {
            get { return (string)GetValue(Pin2Property); }
            set { SetValue(Pin2Property, value); }
        }


        public string Pin3
        {
            get { return (string)GetValue(Pin3Property); }
            set { SetValue(Pin3Property, value); }
        }



        public string Pin4
        {
            get { return (string)GetValue(Pin4Property); }
            set { SetValue(Pin4Property, value); }
        }


        public string Pin
        {
            get { return (string)GetValue(PinProperty); }
            set { SetValue(PinProperty, value); }
        }


        public bool PinEntered
        {
            get { return (bool)GetValue(PinEnteredProperty); }
            set { SetValue(PinEnteredProperty, value); }
        }


        public Command PinCommand
        {
            get { return (Command)GetValue(PinCommandProperty); }
            set { SetValue(PinCommandProperty, value); }
        }


        public PinView()
        {
	        // InitializeComponent has to run first because it creates Entry1 through Entry4 from
	        // the XAML. Setting Pin to empty gives the bound source an empty string before any
	        // typing.
	        InitializeComponent ();
            Pin = string.Empty;

            Entry1.TextChanged += Entry1_TextChanged;
            Entry2.TextChanged += Entry2_TextChanged;
            Entry3.TextChanged += Entry3_TextChanged;
            Entry4.TextChanged += Entry4_TextChanged;
        }

        /// <summary>
        /// Empties the boxes, last first as backspacing would, for another try.
        /// </summary>
        public void Clear()
        {
            // Each assignment fires that box's handler if the box held text. Emptying Entry4 turns
            // PinEntered false, and focus then steps back one box at a time, ending on Entry1.
            Entry4.Text = string.Empty;
            Entry3.Text = string.Empty;
            Entry2.Text = string.Empty;
            Entry1.Text = string.Empty;
            // This is set here as well because an already empty Entry4 raises no TextChanged, so
            // its handler would not reset the flag.
            PinEntered = false;
        }

        private void Entry4_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;

            if (entry.Text.Length > 0)
            {
                Entry4.Unfocus();
                // Pin is written before PinEntered, so a listener reacting to the flag already
                // sees the full code; for boxes "1", "2", "3" and "4" it is "1234".
                Pin = Entry1.Text + Entry2.Text + Entry3.Text + Entry4.Text;
                PinEntered = true;
            }

            else
            {
                // Deleting the last digit sends focus back to the third box and withdraws
                // PinEntered.
                Entry3.Focus();
                Pin = Entry1.Text + Entry2.Text + Entry3.Text + Entry4.Text;
                PinEntered = false;
            }
        }

        private void Entry3_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;


            if (entry.Text.Length > 0)
            {
                // Focus goes forward on a typed character and back on a deletion.
                Entry4.Focus();
            }
            else
            {
                Entry2.Focus();
            }

            // An empty or null box adds nothing to the join, so "1", "2", "" and "" give "12".
            Pin = Entry1.Text + Entry2.Text + Entry3.Text + Entry4.Text;
        }

        private void Entry2_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;


            if (entry.Text.Length > 0)
            {
                Entry3.Focus();
            }
            else
            {
                Entry1.Focus();
            }

            Pin = Entry1.Text + Entry2.Text + Entry3.Text + Entry4.Text;
        }

        private void Entry1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;


            // The first box has no box before it, so clearing it leaves focus where it is.
            if (entry.Text.Length > 0)
            {
                Entry2.Focus();
            }

            Pin = Entry1.Text + Entry2.Text + Entry3.Text + Entry4.Text;
        }
    }
}
