/*
 * Loads a users list for an instance ID in the background and exposes a static hook for toggling
 * the top-bar loader; back presses go through the view model's command.
 */
#pragma warning disable 1591

using Xamarin.Forms;
using Mirelor.Mobile.ViewModels.Screens;
using Mirelor.Mobile.CustomControls;
using System;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.Views.Screens
{
    public partial class AssignView : BaseView
    {
        #region Properties

        private AssignViewModel vm;
        /// <summary>
        /// Static, so it targets the most recently constructed view.
        /// </summary>
        public static Action<bool> ShowLoader;

        #endregion Properties

        #region Constructors

        public AssignView(string instanceId)
        {
            InitializeComponent();
            vm = BindingContext as AssignViewModel;
            SetBaseViewModel(vm);

#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            // Not awaited, so the constructor returns before the list loads.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await vm.GetUsersList(instanceId);
            });
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed

            ShowLoader = InitLoader;
        }

        #endregion Constructors

        #region Methods

        private void InitLoader(bool isLoading)
        {
            vm.IsTopBarLoader = isLoading;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the selection lets the same row be selected again.
            AssignUsersList.SelectedItem = null;
           
        }

        protected override bool OnBackButtonPressed()
        {
            GlobalConstants.IsFromMainPage = true;
            vm.GoBackCommand.Execute(null);
            // Returning true suppresses default back navigation; the command handles it.
            return true;
        }

        #endregion Methods
    }
}
