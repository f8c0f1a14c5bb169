/*
 * Backs the settings screen: the constructor fills SettingOptionsList with two entries, and
 * choosing one through SelectedOption runs ItemsNavigation, which opens the change-password page
 * only for the ChangePass entry.
 */
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Views.Screens;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Mirelor.Mobile.ViewModels.Screens
{
    public class SettingsViewModel : BaseViewModel
    {

        public ObservableCollection<SettingOptions> _settingOptionsList = new ObservableCollection<SettingOptions>();
        public SettingOptions _selectedOption = new SettingOptions();

        public SettingsViewModel()
        {
            SettingOptionsList = new ObservableCollection<SettingOptions>
            {
                new SettingOptions{IsIcon = true,OptionIcon = "NotificationImg",OptionId = "Notification",OptionName = Translations.Translations.NotificationLbl},               
                new SettingOptions{IsIcon = false,OptionIcon = "ImgChange",OptionId = "ChangePass",OptionName = Translations.Translations.changePasswordTxt},
            };
        }

        public ObservableCollection<SettingOptions> SettingOptionsList
        {
            get => _settingOptionsList;
            set
            {
                _settingOptionsList = value;
                RaisePropertyChanged(() => SettingOptionsList);
            }
        }

        /// <summary>
        /// This auto-property is the store that IsAllow reads and writes, so both names always hold
        /// the same value.
        /// </summary>
        public bool _isAllow { get; set; }
        public bool IsAllow
        {
            get => _isAllow;
            set
            {
                _isAllow = value;
                RaisePropertyChanged(() => IsAllow);
            }
        }


        /// <summary>
        /// Every assignment, including the same item again or null, raises the change and runs
        /// ItemsNavigation, which is async void and so is not awaited.
        /// </summary>
        public SettingOptions SelectedOption
        {
            get => _selectedOption;
            set
            {
                _selectedOption = value;                
                RaisePropertyChanged(() => SelectedOption);
                ItemsNavigation();
            }
        }

        private async void ItemsNavigation()
        {
            if (SelectedOption != null)
            {
                // Only ChangePass leads to a page; the Settings id and the Notification entry from
                // the constructor fall through without any action.
                if (SelectedOption.OptionId == "Settings")
                {
                }               
                else if (SelectedOption.OptionId == "ChangePass")
                {
                    // The static flag is set before the push, so it is already true when the new
                    // page is built.
                    GlobalConstants.IsChangePassword = true;
                    await ((Application.Current.MainPage as NavigationPage)).Navigation.PushAsync(new UpdatePasswordView());
                }
               
            }
        }


    }
}
