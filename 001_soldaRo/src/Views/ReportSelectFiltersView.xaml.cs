/*
 * Shows a report's filters through a ReportFilterViewModel built from the given filters, report
 * type and date range, which also serves as the page's binding context. The constructor adds a
 * plus-icon button to the menu that runs the view model's AddFilterCommand. Tapping a filter row
 * opens an action sheet whose choice is passed to the view model's Edit or Delete for that row.
 */
using System;
using System.Collections.Generic;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.ViewModels.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using soldaRo.Services;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportSelectFiltersView : HasBackNotificationPage
    {
        public ReportFilterViewModel ViewModel { get; }

        public ReportSelectFiltersView(IList<FilterModel> filters, OlapReportType reportType, DateRange dateRange)
        {
            InitializeComponent();

            var viewModel = new ReportFilterViewModel(filters, reportType, dateRange)
            {
                Title = LocalizationService.Instance.GetLocalization("navBarTitleFilters")
            };
            // ViewModel must be set before the add button is built, because the tap recognizer
            // reads ViewModel.AddFilterCommand at that moment.
            BindingContext = ViewModel = viewModel;

            var addButton = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 30,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = ViewModel.AddFilterCommand
                    },
                },
                Children =
                {
                    new FFImageLoading.Svg.Forms.SvgCachedImage
                    {
                        // Replaces the text "icon_color" inside the SVG with a light grey, tinting
                        // the plus icon.
                        ReplaceStringMap = new Dictionary<string, string>
                        {
                            { "icon_color", "#e1e1e1" },
                        },
                        Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 20,
                    },
                }
            };

            Menu.ActionButtons.Children.Add(addButton);

            // InitMenu runs after the add button is placed in ActionButtons.
            Menu.InitMenu();
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Clearing the selection lets the same row be tapped again and leaves no row
            // highlighted.
            listView.SelectedItem = null;
        }

        async void ShowHideMenu(object sender, EventArgs e)
        {
            // The tapped Grid's binding context is the row's item view model.
            var item = (sender as Grid)?.BindingContext as ReportFilterItemViewModel;

            var action = await Application.Current.MainPage.DisplayActionSheet(
                string.Empty,
                LocalizationService.Instance.GetLocalization("navBarBtnCancel"),
                string.Empty,
                LocalizationService.Instance.GetLocalization("wordEdit"),
                LocalizationService.Instance.GetLocalization("wordDelete"));

            // DisplayActionSheet returns the chosen button's text, so the choice is matched
            // against the same localized labels; Cancel matches neither branch.
            if (action == LocalizationService.Instance.GetLocalization("wordEdit"))
            {
                ViewModel.Edit(item);
            }

            if (action == LocalizationService.Instance.GetLocalization("wordDelete"))
            {
                ViewModel.Delete(item);
            }
        }
    }
}
