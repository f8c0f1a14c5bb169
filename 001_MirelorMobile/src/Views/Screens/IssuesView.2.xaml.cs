using Mirelor.Api.Models;
using Mirelor.Mobile.ViewModels.Base;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssuesView : ContentPage
    {
        /// <summary>
        /// The view model is attached by ViewModelLocator.AutoWireViewModel in the XAML, not here.
        /// </summary>
        public IssuesView()
        {
            // Named controls such as carousel and dotsLayout stay null until this runs.
            InitializeComponent();
        }
    }
}
