/*
 * Shows or hides a Grid depending on whether its binding context carries an alert with a non-empty
 * message. Attaching subscribes to the grid's BindingContextChanged event and detaching
 * unsubscribes, so visibility is recomputed only when the context is replaced.
 */
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Pages.Dashboard;
using System;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Behaviors
{
    public class VisibleWhenMessageSetBehavior : Behavior<Grid>
    {
        public static readonly BindableProperty AlertProperty = BindableProperty.Create(
            propertyName: "Alert",
            returnType: typeof(Alert),
            declaringType: typeof(VisibleWhenMessageSetBehavior),
            defaultBindingMode: BindingMode.OneWay);

        public Alert Alert
        {
            get => (Alert)GetValue(AlertProperty);
            set => SetValue(AlertProperty, value);
        }
        protected override void OnAttachedTo(Grid bindable)
        {
            bindable.BindingContextChanged += OnBindingContextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Grid bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs args)
        {
            var grid = sender as Grid;
            // Contexts that are not ISummaryTariffAction leave IsVisible unchanged.
            if (grid?.BindingContext is ISummaryTariffAction bc)
            {
                // A null Alert or Message makes the lifted comparison false, so the grid is
                // hidden; an empty message hides it as well.
                grid.IsVisible = bc.Alert?.Message?.Length > 0;
            }
        }
    }
}
