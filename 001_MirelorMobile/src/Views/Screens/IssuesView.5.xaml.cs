namespace Mirelor.Mobile.Views.Screens
{
    using Mirelor.Mobile.Components;
    using Mirelor.Mobile.Components.Interfaces;
    using Mirelor.Mobile.Configuration;
    using Mirelor.Mobile.CustomControls;
    using Mirelor.Mobile.Models.Lanrerex;
    using Mirelor.Mobile.Services;
    using Mirelor.Mobile.Util;
    using Mirelor.Mobile.ViewModels;
    using Mirelor.Mobile.ViewModels.Base;
    using Mirelor.Mobile.Views.Popops;
    using Plugin.InputKit.Shared.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssuesView : ContentPage
    {

    }
}
