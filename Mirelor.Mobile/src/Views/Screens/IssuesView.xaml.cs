/*
 * Code-behind for a page that shows issues in a swipeable carousel, backed by the IssuesViewModel
 * found in the XAML binding context. The constructors set the view model's load id and data type.
 * The first constructor then fetches data through LoadTypeData, which shows a loader, runs
 * GetTaskList off the UI thread and binds IssuesTypeCollection to the carousel on the main thread.
 * Swiping updates the dot indicator, the view model's selected position and the heading label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mirelor.Mobile.ViewModels;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.ViewModels.Screens;
using System.Threading.Tasks;
using Mirelor.Mobile;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using CarouselView.FormsPlugin.Abstractions;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssuesView : ContentPage
    {

        private IssuesViewModel vm;

        public IssuesView(LoadIssueDataType loadIssueDataType)
        {
            try
            {
                InitializeComponent();
                // Each carousel page is the issue list built in code (IssuesView.Templates.cs).
                carousel.ItemTemplate = new DataTemplate(LoadIssuesPageTemplate);
                vm = BindingContext as IssuesViewModel;
                // The default constructor loads issues for the stored user id; the Properties
                // indexer throws if the "userId" key is absent, and the catch below handles that.
                vm.LoadIssueTypeId = Application.Current.Properties["userId"] as string;
                vm.LoadIssueDataType = loadIssueDataType;
                TaskLbl.Text = Translations.Translations.NotAssignedLbl;
                LoadTypeData();
            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }

        public IssuesView(string id, LoadIssueDataType loadIssueDataType)
        {
            InitializeComponent();
            carousel.ItemTemplate = new DataTemplate(LoadIssuesPageTemplate);
            TaskLbl.Text = Translations.Translations.NotAssignedLbl;
            vm = BindingContext as IssuesViewModel;
            vm.LoadIssueTypeId = id;
            vm.LoadIssueDataType = loadIssueDataType;
            // This constructor starts no fetch, so it binds whatever the collection holds at this
            // moment.
            Device.BeginInvokeOnMainThread(() =>
            {
                carousel.ItemsSource = vm.IssuesTypeCollection;
            });
        }

        public async Task LoadTypeData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The spinner appears only while the global flag says issues are not yet loaded.
                if (!GlobalConstants.IsIssuesLoad)
                    issuesLoader.IsVisible = issuesLoader.IsRunning = true;
            });
            await Task.Run(async () =>
            {

                await vm.GetTaskList();
            });

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The delay runs inside a fire-and-forget main-thread callback, so the task
                // returned by LoadTypeData can finish before the carousel is rebound.
                await Task.Delay(500);
                carousel.ItemsSource = vm.IssuesTypeCollection;
                issuesLoader.IsVisible = issuesLoader.IsRunning = false;
            });
        }

        private void AlertTypeCarouselView_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // The position indexes dotsLayout.Children directly, so each carousel page needs its
            // own dot. For example, a swipe to position 2 first resets every dot, then marks the
            // third one as selected.
            int position = e.NewValue;
            foreach (var item in dotsLayout.Children)
            {
                ((Image)item).Source = "Unselected1";
            }
            ((Image)dotsLayout.Children[position]).Source = "SelectedDot";
            vm.SelectedAlertTypePosition = position;
            switch (vm.SelectedAlertTypePosition)
            {
                case 0:
                    TaskLbl.Text = Translations.Translations.NotAssignedLbl;
                    break;
                case 1:
                    TaskLbl.Text = Translations.Translations.AssignedLbl;
                    break;
                case 2:
                    TaskLbl.Text = Translations.Translations.SolvedLbl;
                    break;
                default:
                    break;
            }
        }

        public void TabAppearing()
        {
            // Each call fetches the task list again and rebinds the carousel.
            LoadTypeData();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
