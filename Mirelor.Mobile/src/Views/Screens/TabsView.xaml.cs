using System;
using Mirelor.Mobile.ViewModels;
using Mirelor.Mobile.ViewModels.Screens;
using Xamarin.Forms;

namespace Mirelor.Mobile.Views.Screens
{
    public partial class TabsView : BaseView
    {
        private TabsViewModel vm;
        /// <summary>
        /// Static hook the services call around a load; it drives the top-bar loader of the
        /// most recently built TabsView.
        /// </summary>
        public static Action<bool> ShowLoader;

        /// <summary>
        /// Layout and bindings live in the XAML; the view model is auto-wired there.
        /// </summary>
        public TabsView()
        {
            // Must run first so the named XAML elements exist before any use.
            InitializeComponent();
            vm = BindingContext as TabsViewModel;
            SetBaseViewModel(vm);
            ShowLoader = InitLoader;
        }

        /// <summary>
        /// Tabs host showing a customer's or saved view's issues page under its name.
        /// </summary>
        public TabsView(ContentPage page, string name) : this()
        {
            vm.SubIssuesView(page, name);
        }

        private void InitLoader(bool isLoading)
        {
            vm.IsTopBarLoader = isLoading;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ShowLoader = InitLoader;
            vm.ViewAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.ViewDisappearing();
        }
    }
}
