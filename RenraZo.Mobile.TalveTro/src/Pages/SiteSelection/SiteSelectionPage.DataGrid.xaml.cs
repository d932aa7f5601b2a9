/*
 * Builds the page's data grid when the view activates and keeps it in step with the selected site
 * and the view model's data. The grid is replaced when the view model's Df changes and refreshed
 * when Sites changes. SelectedSite is applied again after each change so the selection carries
 * over. All subscriptions are disposed with the activation.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Akavache;
using Plugin.Permissions;
using Essential.LogService;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Syncfusion.DataSource;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Models;
using RenraZo.Mobile.TalveTro.Services;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.SfRating.XForms;
using RenraZo.Customer.Info.Contract;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.SiteSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSelectionPage : BaseView, IViewFor<SiteSelectionPageModel>, IActivatableView
    {
        public SiteSelectionPage()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Clearing first means a repeated activation leaves only one grid in the
                // container.
                _gridContainer.Children.Clear();

                _dataGrid = CreateDataGrid(ViewModel!.Df);
                _dataGrid.SelectedItem = SelectedSite;
                _gridContainer.Children.Add(_dataGrid);

                // Skip(1) drops the initial value, which the grid already received on the line
                // above.
                this.WhenAnyValue(v => v.SelectedSite)
                    .Skip(1)
                    .Subscribe(s => _dataGrid.SelectedItem = s)
                    .DisposeWith(disposables);

                // Skip(1) ignores the Df already used to build the grid, and DistinctUntilChanged
                // stops a repeated instance from rebuilding it.
                this.WhenAnyValue(v => v.ViewModel!.Df)
                    .Skip(1)
                    .DistinctUntilChanged()
                    .Subscribe(df =>
                    {
                        // A null Df keeps the existing grid.
                        if (df is null) return;

                        _gridContainer.Children.Clear();
                        _dataGrid = CreateDataGrid(df);
                        _gridContainer.Children.Add(_dataGrid);

                        // Reapplies the current selection to the replacement grid.
                        _dataGrid.SelectedItem = SelectedSite;
                    })
                    .DisposeWith(disposables);
                this.WhenAnyValue(v => v.ViewModel!.Sites)
                    .Skip(1)
                    .DistinctUntilChanged()
                    .Subscribe(sites =>
                    {
                        // A null Sites list or a grid without a view is ignored.
                        if (sites is not null &&
                            _dataGrid.View is not null)
                        {
                            _dataGrid.View.Refresh();
                            // Selection is assigned again after the refresh.
                            _dataGrid.SelectedItem = SelectedSite;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
