/*
 * Keeps the chart's main axis zoom in step with the page model that arrives as the binding
 * context. On each context change it drops the handler from the previous model, subscribes to the
 * new one and picks which zoom property to watch from the current orientation. It applies the zoom
 * at once when both zoom values are positive. Later change events for the watched property reapply
 * the zoom.
 */
using ReactiveUI;
using RenraZo.Customer.Info.Nswag.Client;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.Buttons;
using System.CodeDom.Compiler;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Usage
{
    /// <summary>
    /// This view contains the electricity usage data chart.
    /// </summary>
    public partial class ElectricityUsageChart : SfChart
    {
        /// <summary>
        /// Name of the model property whose change events reapply the zoom; it is chosen only when
        /// the binding context changes.
        /// </summary>
        private string ZoomFactor;
        private UsageChartPageModel _usageChartPageModel;

        public ElectricityUsageChart()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_usageChartPageModel != null)
            {
                // Detaching first stops an old model from still driving this chart.
                _usageChartPageModel.PropertyChanged -= UsageChartPageModel_PropertyChanged;
            }

            // UsageChart page passes UsageChartPageModel as the binding context.
            _usageChartPageModel = (UsageChartPageModel)BindingContext;

            if (_usageChartPageModel == null)
            {
                return;
            }

            // We need to know when the zoom factor for the current orientation changes.
            _usageChartPageModel.PropertyChanged += UsageChartPageModel_PropertyChanged;

            ZoomFactor = _usageChartPageModel.IsLandscape ? nameof(_usageChartPageModel.ZoomFactorLandscape) : nameof(_usageChartPageModel.ZoomFactor);

            // When either value is zero or negative, the zoom waits for a change event.
            if (_usageChartPageModel.ZoomFactorLandscape > 0 && _usageChartPageModel.ZoomFactor > 0)
            {
                SetZoomFactor();
            }
        }

        private void UsageChartPageModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ZoomFactor)
            {
                SetZoomFactor();
            }
        }

        /// <summary>
        /// Orientation is read at call time, so each call applies the value for the current
        /// orientation.
        /// </summary>
        private void SetZoomFactor() => mainAxis.ZoomFactor = _usageChartPageModel.IsLandscape ? _usageChartPageModel.ZoomFactorLandscape : _usageChartPageModel.ZoomFactor;
    }
}
