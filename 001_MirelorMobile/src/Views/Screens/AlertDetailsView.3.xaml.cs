using System.Linq;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Helpers.Interface;
using Mirelor.Mobile.ModelViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mirelor.Mobile.Views.Components;
using Mirelor.Mobile.Views.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using static Mirelor.Mobile.Helpers.Constants;
using Mirelor.Mobile.DAL;
using Plugin.InputKit.Shared.Controls;
using Acr.UserDialogs;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AlertDetailsView : BaseView
    {


        /// <summary>
        /// These ids are public constants, so other code can reference them by name.
        /// </summary>
        public const string idFilterId = "3bae4390-5656-4716-b52a-189316bcc15c";
        public const string GroupAlertDetailsTypeId = "60fa8038-8ddc-41d1-80d5-6db8c3f4afc8";
        public const string UsersFilterId = "4a83a1df-2bd9-42bc-86cc-c1356ed17516";
        public AlertDetailsView()
        {
            InitializeComponent();
            // BindingContext is set before the gestures are wired, because the AssignCommand
            // instances passed to the tap recognizers are read from the view model at that point.
            BindingContext = new AlertDetailsModelView();
            NavigationPage.SetHasNavigationBar(this, false);

            //Events
            TickImg.GestureRecognizers.Add(new TapGestureRecognizer { Command = _ViewModel.AssignCommand, NumberOfTapsRequired = 1 });
            // The label shares the tick's command, so tapping either one triggers the same
            // assignment.
            NotAssignedLbl.GestureRecognizers.Add(new TapGestureRecognizer { Command = _ViewModel.AssignCommand, NumberOfTapsRequired = 1 });
        }

    }

    
}
