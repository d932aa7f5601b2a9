/*
 * Connects the dashboard's store inventory view to its view model through ReactiveUI bindings. The
 * bindings are created each time the view activates and are disposed when it deactivates. The busy
 * flag drives the activity indicator and dims the sort picker. The inventory list fills three
 * collection views and sets the height limit of two grids. Images fill the banner slider, and the
 * view-by choice sets the two-in-one layout's index.
 */
using System;
using System.Reactive.Disposables;
using Control2.Generic.Layout;
using TalveTro.Data.GarrilixWcf.Model;
using ReactiveUI;
using ReactiveUI.XamForms;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Interfaces.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardPage
		: BaseView, IViewFor<DashboardPageModel>
	{
		public DashboardPage()
		{
			InitializeComponent();
			// Runs after InitializeComponent because the bindings reach the named XAML elements.
			this.Initialize();
		}

		private void Initialize()
		{
			// Every binding is added to disposables, so each activation starts with a fresh set
			// and the old set is released on deactivation.
			this.WhenActivated(
				disposables =>
					{
						this.OneWayBind(this.ViewModel, vm => vm.IsBusy, view => view.ActivityIndicator.IsRunning)
							.DisposeWith(disposables);

						// The identity converter passes the boolean IsBusy value straight to
						// IsVisible.
						this.OneWayBind(
								this.ViewModel,
								vm => vm.IsBusy,
								view => view.ActivityIndicator.IsVisible,
								vm => vm)
							.DisposeWith(disposables);

						this.WhenAnyValue(x => x.ViewModel.Images).WhereNotNull().Subscribe(x =>
						{
							// The background colour is set only on the first image list, while the
							// slider still has no ItemsSource.
							if (CardViewBannerSlider.ItemsSource == null)
							{
								CardViewBannerSlider.BackgroundColor = Color.FromHex("#EFEFEF");
							}

							CardViewBannerSlider.ItemsSource = x;
						}).DisposeWith(disposables);

						this.OneWayBind(this.ViewModel, vm => vm.InventoryItems,
							view => view.CollectionViewMoreLikeThis.ItemsSource).DisposeWith(disposables);

						this.OneWayBind(this.ViewModel, vm => vm.InventoryItems,
							view => view.StoreProductsCollectionView.ItemsSource).DisposeWith(disposables);
						
                        this.OneWayBind(this.ViewModel, vm => vm.InventoryItems,
							            view => view.StoreProducts2CollectionView.ItemsSource).DisposeWith(disposables);

						this.OneWayBind(this.ViewModel, vm => vm.IsBusy,
							view => view.SortView.Opacity, x => x ? 0.5d : 1d).DisposeWith(disposables);

						this.OneWayBind(this.ViewModel, vm => vm.ViewByModelList, view => view._2In1PageLayout.ItemsSource)
							.DisposeWith(disposables);

						this.BindCommand(this.ViewModel, vm => vm.SwitchViewsCommand, view => view.TapGestureSwitchViews).DisposeWith(disposables);

						this.OneWayBind(ViewModel, vm => vm.InventoryItems.Count, view => view.StoreProducts2Grid.MaximumHeightRequest, MobileHelpers.GetGridHeight).DisposeWith(disposables);

						this.OneWayBind(ViewModel, vm => vm.InventoryItems.Count, view => view.MobileInventoryGrid.MaximumHeightRequest, MobileHelpers.GetGridHeight).DisposeWith(disposables);

						this.OneWayBind(this.ViewModel, vm => vm.SelectedViewByModel, view => view._2In1PageLayout.SelectedItemValue).DisposeWith(disposables);

						// A value equal to AppConstants.ListViewBy selects index 0, and any other
						// value selects index 1.
						this.WhenAnyValue(x => x.ViewModel.SelectedViewByModel).WhereNotNull().Subscribe(value =>
						{
							double? selectedIndex = null;

							if (value.Value == AppConstants.ListViewBy)
							{
								selectedIndex = 0;
							}
							else
							{
								selectedIndex = 1;
							}

							if (selectedIndex != null)
							{
								this._2In1PageLayout.SelectedIndex = (int)selectedIndex;
							}

						}).DisposeWith(disposables);

						
						this.OneWayBind(this.ViewModel, vm => vm.SortOptions, view => view.SortView.ItemsSource).DisposeWith(disposables);
						// From the view model, the value is the Option's Value, or an empty string
						// when it is null or not an Option. From the view, the value goes through
						// AppSettings.Instance.Name.
						this.Bind(this.ViewModel, vm => vm.SortSelected, view => view.SortView.SelectedValue,
							x => ((Option)x)?.Value ?? "", x => AppSettings.Instance.Name(x)).DisposeWith(disposables);
						// Allows 20 per option plus 20, so 3 options give a maximum height of 80.
						this.OneWayBind(ViewModel, vm => vm.SortOptions.Count, view => view.SortView.MaximumHeightRequest, pickerSize => Math.Abs((double)pickerSize * 20) + 20).DisposeWith(disposables);
						// Replacing SortOptions also rewrites the picker's SelectedValue through
						// GetSortString, alongside the two-way SortSelected binding.
						this.OneWayBind(this.ViewModel, vm => vm.SortOptions, view => view.SortView.SelectedValue, MobileHelpers.GetSortString).DisposeWith(disposables);

					});
		}
	}
}
