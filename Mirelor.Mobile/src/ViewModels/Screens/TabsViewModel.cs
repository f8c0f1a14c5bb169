/*
 * Hosts the main tab screen. One ContentView stays bound for the whole life of the view model, and
 * switching tabs replaces only its Content with a fresh perspective, issues, notifications or user
 * view, while flag and icon properties drive the toolbar and tab bar. Each tab setup also reloads
 * the signed-in user's name, email and picture from the local user table on a background task.
 * Changing the profile picture starts from an action sheet, checks permissions, takes or picks a
 * photo, decodes it with SkiaSharp and opens a cropping page. When the User tab appears again,
 * ViewAppearing picks up GlobalConstants.croppedImage, uploads it as base64 and saves the server's
 * image path to the local user record. ViewAppearing and ViewDisappearing must be called as a
 * pair, because the first adds MessagingCenter subscriptions for the notification edit button and
 * the second removes them.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views.Screens;
using Mirelor.Mobile.ViewModels.Screens;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Models;
using System.Collections.Generic;
using System.Linq;
using Mirelor.Mobile.DependencyServices;
using Plugin.Media;
using Plugin.Permissions;
using SkiaSharp;
using System.IO;

namespace Mirelor.Mobile.ViewModels.Screens
{
    /// <summary>
    /// View model behind the tabbed main screen. Its state is shared with other screens through
    /// static GlobalConstants fields such as UserImageUrl, croppedImage and IsFromMainPage.
    /// </summary>
    public class TabsViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled only inside the background task started by DisplayPageSetup, from the "userId"
        /// application property. RemovePhoto and UploadPic use it to look up the local user, so it
        /// stays null until that task has read the key.
        /// </summary>
        string userId;
        public Action<bool> ShowLoader;
        private readonly IPushNotificationTokenService pushNotificationTokenService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IDbService<User> _userDbService;
        private readonly IDbService<TokenModel> _tokenDbService;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Records the tab that is showing, so ViewAppearing can forward the appearing event to the
        /// matching view. DisplayPageSetup and SubIssuesView both set it.
        /// </summary>
        private TabType TabType;
        /// <summary>
        /// Each of these four fields holds the latest view built for its tab. Every
        /// DisplayPageSetup call for a tab replaces the old instance, and a tab that has never been
        /// opened leaves its field null, which is why ViewAppearing checks for null.
        /// </summary>
        private CustomerPerspectiveView customerPerspectiveTab;
        private IssuesView issuesTab;
        private NotificationView notificationTab;
        private UserView userTab;
        /// <summary>
        /// Created once in the constructor and never replaced. Tabs change by assigning
        /// GetPageContent.Content, so the binding to the ContentView itself stays the same.
        /// </summary>
        private ContentView _getPageContent;
        public ContentView GetPageContent
        {
            set
            {
                _getPageContent = value;
                RaisePropertyChanged(() => GetPageContent);
            }
            get { return _getPageContent; }
        }

        private bool _isTopBarLoader;
        /// <summary>
        /// These fields hold the last choice made on the notification and image action sheets. The
        /// text of the chosen button is mapped to the enum before the switch dispatches on it.
        /// </summary>
        NotificationEditTypes notificationEditTypes;
        SelectImageTypes selectImageTypes;
        /// <summary>
        /// Also sets IsSynced to the opposite value and raises change notifications for both. For
        /// example, setting true shows the loader and makes IsSynced false.
        /// </summary>
        public bool IsTopBarLoader
        {
            set
            {
                _isTopBarLoader = value;
                RaisePropertyChanged(() => IsTopBarLoader);
                IsSynced = !value;
            }
            get { return _isTopBarLoader; }
        }

        private string _topLabelText;
        public string TopLabelText
        {
            set
            {
                _topLabelText = value;
                RaisePropertyChanged(() => TopLabelText);
            }
            get { return _topLabelText; }
        }

        private string _subIssuesText;
        public string SubIssuesText
        {
            set
            {
                _subIssuesText = value;
                RaisePropertyChanged(() => SubIssuesText);
            }
            get { return _subIssuesText; }
        }

        private bool _isToolbarVisible;
        public bool IsToolbarVisible
        {
            set
            {
                _isToolbarVisible = value;
                RaisePropertyChanged(() => IsToolbarVisible);
            }
            get { return _isToolbarVisible; }
        }

        private bool _isPlusVisible;
        public bool IsPlusVisible
        {
            set
            {
                _isPlusVisible = value;
                RaisePropertyChanged(() => IsPlusVisible);
            }
            get { return _isPlusVisible; }
        }

        private bool _isSearchVisible;
        public bool IsSearchVisible
        {
            set
            {
                _isSearchVisible = value;
                RaisePropertyChanged(() => IsSearchVisible);
            }
            get { return _isSearchVisible; }
        }

        private bool _isEditVisible;
        public bool IsEditVisible
        {
            set
            {
                _isEditVisible = value;
                RaisePropertyChanged(() => IsEditVisible);
            }
            get { return _isEditVisible; }
        }

        private string _editText;
        public string EditText
        {
            set
            {
                _editText = value;
                RaisePropertyChanged(() => EditText);
            }
            get { return _editText; }
        }

        private bool _isEditEnable;
        public bool IsEditEnable
        {
            set
            {
                _isEditEnable = value;
                RaisePropertyChanged(() => IsEditEnable);
            }
            get { return _isEditEnable; }
        }

        private bool _isUserGridVisible;
        public bool IsUserGridVisible
        {
            set
            {
                _isUserGridVisible = value;
                RaisePropertyChanged(() => IsUserGridVisible);
            }
            get { return _isUserGridVisible; }
        }

        private bool _isSubLabelVisible;
        public bool IsSubLabelVisible
        {
            set
            {
                _isSubLabelVisible = value;
                RaisePropertyChanged(() => IsSubLabelVisible);
            }
            get { return _isSubLabelVisible; }
        }

        private ImageSource _customerImage;
        public ImageSource CustomerImage
        {
            set
            {
                _customerImage = value;
                RaisePropertyChanged(() => CustomerImage);
            }
            get { return _customerImage; }
        }

        private ImageSource _issuesImage;
        public ImageSource IssuesImage
        {
            set
            {
                _issuesImage = value;
                RaisePropertyChanged(() => IssuesImage);
            }
            get { return _issuesImage; }
        }

        private ImageSource _notificationsImage;
        public ImageSource NotificationsImage
        {
            set
            {
                _notificationsImage = value;
                RaisePropertyChanged(() => NotificationsImage);
            }
            get { return _notificationsImage; }
        }

        private ImageSource _userImage;
        public ImageSource UserImage
        {
            set
            {
                _userImage = value;
                RaisePropertyChanged(() => UserImage);
            }
            get { return _userImage; }
        }

        private bool _isSynced;
        public bool IsSynced
        {
            set
            {
                _isSynced = value;
                RaisePropertyChanged(() => IsSynced);
            }
            get { return _isSynced; }
        }

        private string _emailId;
        public string EmailId
        {
            set
            {
                _emailId = value;
                RaisePropertyChanged(() => EmailId);
            }
            get { return _emailId; }
        }

        private string _userName;
        public string UserName
        {
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
            get { return _userName; }
        }

        private ImageSource _userSource;
        public ImageSource UserSource
        {
            set
            {
                _userSource = value;
                RaisePropertyChanged(() => UserSource);
            }
            get { return _userSource; }
        }

        private ImageSource _userPlaceholderSource;
        public ImageSource UserPlaceholderSource
        {
            set
            {
                _userPlaceholderSource = value;
                RaisePropertyChanged(() => UserPlaceholderSource);
            }
            get { return _userPlaceholderSource; }
        }

        /// <summary>
        /// GetPageContent must exist before DisplayPageSetup runs, because setup writes to
        /// GetPageContent.Content. The perspective tab is the starting tab.
        /// </summary>
        public TabsViewModel(IPushNotificationTokenService pushNotificationTokenService,
                             IAuthenticationService authenticationService,
                             IDbService<User> userDbService,
                             IDbService<TokenModel> tokenDbService,
                             INotificationService notificationService)
        {
            this.pushNotificationTokenService = pushNotificationTokenService;
            _authenticationService = authenticationService;
            _notificationService = notificationService;
            _userDbService = userDbService;
            _tokenDbService = tokenDbService;
            GetPageContent = new ContentView();
            DisplayPageSetup(GlobalConstants.PerspectiveStyleId);
            // DependencyService.Get returns null when no platform implementation is registered,
            // and the null-conditional call then skips the permission prompt.
            DependencyService.Get<INotificationPermission>()?.AskForPermission();
            // The returned task is not awaited, so the constructor finishes before the token is
            // read or posted.
            PostFCMToken();
        }

        /// <summary>
        /// Reads the stored push tokens and posts only the first one. Nothing is sent when the
        /// table is empty or the first token is null or empty.
        /// </summary>
        public async Task PostFCMToken()
        {
            var token = string.Empty;
            var tokens = await _tokenDbService.GetAsync();
            if (tokens.Any())
            {
                token = tokens[0].Token;
            }
            if (!string.IsNullOrEmpty(token))
            {
                await pushNotificationTokenService.PostFCMToken(token);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The current tab's view gets its appearing event,
        /// and the User tab also uploads a picture that is waiting after cropping.
        /// </summary>
        public async void ViewAppearing()
        {
            switch (TabType)
            {
                case TabType.Perspective:
                    {
                        if (customerPerspectiveTab != null)
                            customerPerspectiveTab.TabAppearing();
                    }
                    break;
                case TabType.Issues:
                    {
                        if (issuesTab != null)
                            issuesTab.TabAppearing();
                    }
                    break;
                case TabType.Notifications:
                    {
                        if (notificationTab != null)
                            notificationTab.TabAppearing();
                    }
                    break;
                case TabType.User:
                    {
                        if (userTab != null)
                        {
                            userTab.TabAppearing();

                            // A non-null value here means a new cropped picture is waiting. It is
                            // cleared before the upload so that later appearances do not upload it
                            // again.
                            if (GlobalConstants.croppedImage != null)
                            {
                                // The cast assumes a StreamImageSource; any other ImageSource type
                                // would throw InvalidCastException here.
                                var result = (StreamImageSource)GlobalConstants.croppedImage;
                                GlobalConstants.croppedImage = null;
                                // Stream returns a Task of Stream, and .Result waits for it
                                // synchronously before its bytes are read.
                                var imageAsBytes = await result.Stream(CancellationToken.None).Result.ToBytesAsync();


                                // The factory builds a new MemoryStream over the same byte array
                                // on every load, so the preview can be drawn more than once. The
                                // preview appears before the upload starts.
                                UserSource = ImageSource.FromStream(() =>
                                {
                                    return new MemoryStream(imageAsBytes);
                                });
                                if (imageAsBytes != null)
                                    await UploadPic(imageAsBytes);
                            }
                        }
                    }
                    break;
            }

            // The handlers set the edit button's enabled state and text from NotificationViewModel
            // messages. ViewDisappearing removes these subscriptions, so the two methods are meant
            // to be called in turn.
            MessagingCenter.Subscribe<NotificationViewModel>(this, GlobalConstants.ShowEdit, (obj) =>
            {
                IsEditEnable = true;
                EditText = Translations.Translations.EditTxt;
            });

            MessagingCenter.Subscribe<NotificationViewModel>(this, GlobalConstants.HideEdit, (obj) =>
            {
                IsEditEnable = false;
                EditText = string.Empty;
            });
        }

        /// <summary>
        /// Removes the two edit subscriptions and any RefreshNotification subscription this
        /// instance holds as a TabsViewModel sender.
        /// </summary>
        public void ViewDisappearing()
        {
            MessagingCenter.Unsubscribe<NotificationViewModel>(this, GlobalConstants.ShowEdit);
            MessagingCenter.Unsubscribe<NotificationViewModel>(this, GlobalConstants.HideEdit);
            MessagingCenter.Unsubscribe<TabsViewModel>(this, GlobalConstants.RefreshNotification);
        }

        /// <summary>
        /// These command properties are expression-bodied, so each read builds a new Command
        /// instance.
        /// </summary>
        public ICommand SearchCommand => new Command(() =>
        {
            DoSearch();
        });

        void DoSearch()
        {

        }

        public ICommand AddPerspectiveCommand => new Command(() =>
        {
            AddPerspective();
        });

        /// <summary>
        /// async void because it is started from a Command. The perspective page is pushed only
        /// when online and GlobalConstants.IsCustomers is set.
        /// </summary>
        private async void AddPerspective()
        {
            if (CheckConnectivity.IsConnected())
            {
                if (GlobalConstants.IsCustomers)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new PerspectiveView(null,null));
                }
                else
                {
                    await DisplayAlertDialog(Translations.Translations.MirelorLbl, Translations.Translations.NoCustTxt, Translations.Translations.OKLbl);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }

        /// <summary>
        /// The command parameter is the style id of the tapped tab, passed to DisplayPageSetup
        /// unchanged.
        /// </summary>
        public ICommand DisplayCommand => new Command<string>((styleId) =>
        {
            DisplayPageSetup(styleId);
        });

        /// <summary>
        /// First starts a background reload of user details. It then resets every tab icon to
        /// unselected and every toolbar flag to false, and each branch turns on only what its tab
        /// needs. For example, the issues id gives a visible toolbar, a new
        /// IssuesView(LoadIssueDataType.All), the Issues label and only the issues icon selected. A
        /// style id that matches no branch leaves everything reset and keeps the previous content.
        /// </summary>
        public void DisplayPageSetup(string styleId)
        {
            // This task is not awaited, so the name, email and picture fill in after the method
            // returns, and the properties are set from a thread-pool thread. If the "userId" key
            // is missing, nothing loads; errors are passed to ErrorHelper.
            Task.Run(async () =>
            {
                if (Application.Current.Properties.ContainsKey("userId"))
                {
                    try
                    {
                        userId = Application.Current.Properties["userId"] as string;
                        var user = await _userDbService.GetAsync(userId);
                        if(user!=null)
                        {
                            UserName = user.First_Name + " " + user.Last_Name;
                            EmailId = user.Email_User;
                            // With a stored image URL, the loader placeholder shows while the
                            // remote image loads. The URL is also kept in
                            // GlobalConstants.UserImageUrl, so a failed upload can restore it.
                            // Without a URL, the default user icon is shown.
                            if (!string.IsNullOrEmpty(user.Profile_Image))
                            {
                                GlobalConstants.UserImageUrl = user.Profile_Image;
                                UserPlaceholderSource = ImageSource.FromFile("loader.gif");
                                UserSource = ImageSource.FromUri(new Uri(user.Profile_Image));
                            }
                            else
                            {
                                UserPlaceholderSource = ImageSource.FromFile("");
                                UserSource = ImageSource.FromFile("UserIcon");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.Write(ex);
                    }
                }
            });

            // These strings become ImageSource values through Xamarin.Forms' implicit conversion
            // from a file name.
            CustomerImage = "CustomerImage_UnSelected";
            IssuesImage = "IssuesImage_UnSelected";
            NotificationsImage = "NotificationsImage_UnSelected";
            UserImage = "UserImage_UnSelected";

            // IsFromMainPage is true for every branch except the sub-issues branch, which sets it
            // back to false.
            GlobalConstants.IsFromMainPage = true;
            IsToolbarVisible = false;
            IsSearchVisible = false;
            IsPlusVisible = false;
            IsSubLabelVisible = false;
            IsUserGridVisible = false;
            IsEditVisible = false;

            // styleId.Equals throws NullReferenceException when styleId is null, for example from
            // a DisplayCommand without a parameter.
            if (styleId.Equals(GlobalConstants.PerspectiveStyleId))
            {
                IsToolbarVisible = true;
                IsPlusVisible = true;
                TabType = TabType.Perspective;
                customerPerspectiveTab = new CustomerPerspectiveView();
                GetPageContent.Content = null;
                GetPageContent.Content = customerPerspectiveTab.Content;
                // Only the perspective branch calls TabAppearing during setup; the other branches
                // leave that to ViewAppearing.
                customerPerspectiveTab.TabAppearing();

                TopLabelText = Translations.Translations.Label_MyPreferences;
                CustomerImage = "CustomerImage_Selected";
            }

            else if (styleId.Equals(GlobalConstants.IssuesStyleId))
            {
                IsToolbarVisible = true;
                IsSearchVisible = false;
                TabType = TabType.Issues;
                issuesTab = new IssuesView(LoadIssueDataType.All);
                GetPageContent.Content = issuesTab.Content;
                TopLabelText = Translations.Translations.Label_Issues;

                IssuesImage = "IssuesImage_Selected";
            }

            else if (styleId.Equals(GlobalConstants.NotificationStyleId))
            {
                IsToolbarVisible = true;
                IsSearchVisible = false;
                IsEditVisible = true;
                TabType = TabType.Notifications;
                notificationTab = new NotificationView();
                GetPageContent.Content = notificationTab.Content;
                TopLabelText = Translations.Translations.Label_Notifications;

                NotificationsImage = "NotificationsImage_Selected";
            }

            else if (styleId.Equals(GlobalConstants.UserStyleId))
            {
                // The user tab hides the toolbar and shows the user grid instead, and it does not
                // change TopLabelText.
                IsToolbarVisible = false;
                IsUserGridVisible = true;
                IsSearchVisible = true;
                TabType = TabType.User;
                userTab = new UserView();
                GetPageContent.Content = userTab.Content;

                UserImage = "UserImage_Selected";
            }

            else if (styleId.Equals(GlobalConstants.SubIssuesStyleId))
            {
                GlobalConstants.IsFromMainPage = false;
                IsToolbarVisible = true;
                IsSearchVisible = false;
                IsSubLabelVisible = true;
                IssuesImage = "IssuesImage_Selected";
            }
        }

        /// <summary>
        /// page must be an IssuesView, or the cast throws InvalidCastException. The content is
        /// placed before DisplayPageSetup runs, because the sub-issues branch changes only flags
        /// and icons. For example, the name "Doors" gives SubIssuesText "Doors " followed by
        /// Label_Issues.
        /// </summary>
        public void SubIssuesView(ContentPage page, string subIssueName)
        {
            TabType = TabType.Issues;
            issuesTab = (IssuesView)page;
            GetPageContent.Content = page.Content;

            SubIssuesText = subIssueName + " " + Translations.Translations.Label_Issues;

            TopLabelText = Translations.Translations.Label_Issues;

            DisplayPageSetup(GlobalConstants.SubIssuesStyleId);
        }

        public ICommand EditCommand => new Command(async () =>
        {
            await HandleNotification();
        });

        /// <summary>
        /// The sheet offers Cancel and one destructive Clear button. A null result, when the sheet
        /// is dismissed, does nothing, and any text other than the cancel label counts as
        /// clear-all. Exceptions are logged, not rethrown.
        /// </summary>
        async Task HandleNotification()
        {
            try
            {
                string action = await Application.Current.MainPage.DisplayActionSheet(Translations.Translations.MirelorLbl, Translations.Translations.CancelBtn, Translations.Translations.ClearText);
                if (action != null)
                {
                    if (action.Equals(Translations.Translations.CancelBtn))
                    {
                        notificationEditTypes = NotificationEditTypes.Cancel;
                    }
                    else
                    {
                        notificationEditTypes = NotificationEditTypes.ClearAll;
                    }

                    switch (notificationEditTypes)
                    {
                        case NotificationEditTypes.Cancel:
                            break;
                        case NotificationEditTypes.ClearAll:
                            await ClearNotifications();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }

        /// <summary>
        /// Offline, only an alert is shown. On success, RefreshNotification is sent so listeners
        /// reload, and then the server's message is toasted. On failure, the server's error
        /// description is shown.
        /// </summary>
        async Task ClearNotifications()
        {
            if (CheckConnectivity.IsConnected())
            {
                var result = await _notificationService.DeleteNotification();
                if (result.isSuccess)
                {
                    MessagingCenter.Send(this, GlobalConstants.RefreshNotification);
                    await ShowToastMessage.Invoke(result.data.Message);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, result.error.errorDescription, Translations.Translations.OKLbl);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }

        public ICommand ImagePickerCommand => new Command(async () =>
        {
            await HandleImage();
        });

        /// <summary>
        /// Connectivity is checked before the sheet opens, because removing a picture calls the
        /// server and a picked or taken photo leads to an upload. In DisplayActionSheet, Remove is
        /// the destructive button, followed by Gallery and Camera.
        /// </summary>
        async Task HandleImage()
        {
            if (CheckConnectivity.IsConnected())
            {
                string action = await Application.Current.MainPage.DisplayActionSheet(Translations.Translations.MirelorLbl, Translations.Translations.CancelBtn, Translations.Translations.RemoveLbl, Translations.Translations.GalleryText, Translations.Translations.CameraText);
                // A null action, from dismissing the sheet, skips the whole dispatch.
                if (action != null)
                {
                    if (action.Equals(Translations.Translations.CancelBtn))
                    {
                        selectImageTypes = SelectImageTypes.Cancel;
                    }
                    else if (action.Equals(Translations.Translations.GalleryText))
                    {
                        selectImageTypes = SelectImageTypes.Gallery;
                    }
                    else if (action.Equals(Translations.Translations.CameraText))
                    {
                        selectImageTypes = SelectImageTypes.Camera;
                    }
                    else if (action.Equals(Translations.Translations.RemoveLbl))
                    {
                        selectImageTypes = SelectImageTypes.Remove;
                    }

                    switch (selectImageTypes)
                    {
                        case SelectImageTypes.Cancel:
                            break;
                        case SelectImageTypes.Gallery:
                            await ChooseFromGallery();
                            break;
                        case SelectImageTypes.Camera:
                            await TakeAPhoto();
                            break;
                        case SelectImageTypes.Remove:
                            RemovePhoto();
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }

        /// <summary>
        /// The default icon is shown before the delete request. On success, the global URL and the
        /// local record's Profile_Image are cleared, so a later failed upload falls back to the
        /// icon. On failure, an alert is shown.
        /// </summary>
        async Task RemovePhoto()
        {
            UserSource = ImageSource.FromFile("UserIcon");
            UserPlaceholderSource = ImageSource.FromFile("");
            // IsLoading comes from BaseViewModel and wraps only the server call.
            IsLoading = true;
            var response = await _authenticationService.DeleteUserImage();
            IsLoading = false;
            if (response.isSuccess)
            {
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.removePicLbl, Translations.Translations.OKLbl);
                var user = await _userDbService.GetAsync(userId);
                GlobalConstants.UserImageUrl = null;
                user.Profile_Image = null;
                await _userDbService.UpdateAsync(user);
            }
            else
                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl, Translations.Translations.removePicFailedLbl, Translations.Translations.OKLbl);
        }

        /// <summary>
        /// Both permissions are checked. If either is missing, both are requested together, and the
        /// camera opens only when both end up granted; otherwise the method returns without a
        /// message.
        /// </summary>
        async Task TakeAPhoto()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // The name is a 14-digit UTC timestamp from yyyyMMddHHmmss followed by .jpg.
                // Compression quality 30 and no saved metadata keep the file small before it is
                // decoded for cropping.
                StoreCameraMediaOptions options = new StoreCameraMediaOptions()
                {
                    Directory = GlobalConstants.DirectoryName,
                    Name = $"{DateTime.UtcNow:yyyyMMddHHmmss}.jpg",
                    CompressionQuality = 30,
                    SaveMetaData=false
                };

                // A cancelled capture returns null, and DoCrop ignores null files.
                var file = await CrossMedia.Current.TakePhotoAsync(options);
                await DoCrop(file);
            }
        }

        /// <summary>
        /// Only storage permission is needed to pick from the gallery. A denial ends the method
        /// quietly, as in TakeAPhoto.
        /// </summary>
        async Task ChooseFromGallery()
        {
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                storageStatus = results[Permission.Storage];
            }

            if (storageStatus == PermissionStatus.Granted)
            {
                PickMediaOptions pickImageOptions = new PickMediaOptions { CompressionQuality = 30,SaveMetaData = false };
                var file = await CrossMedia.Current.PickPhotoAsync(pickImageOptions);
                await DoCrop(file);
            }
        }

        /// <summary>
        /// The stream is taken with rotation applied, so the bitmap handed to the cropping page is
        /// already upright. SKBitmap.Decode returns null for data it cannot decode. The upload
        /// happens later, in ViewAppearing, when GlobalConstants.croppedImage is set.
        /// </summary>
        async Task DoCrop(MediaFile file)
        {
            if (file != null)
            {
                byte[] data;
                using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                    data = await stream.ToBytesAsync();

                var inputImage = SKBitmap.Decode(data);
                await Application.Current.MainPage.Navigation.PushAsync(new PhotoCroppingPage(inputImage));
            }
        }

        /// <summary>
        /// The bytes are sent as a base64 string behind GlobalConstants.Base64Prefix, which makes
        /// the payload about 4/3 the size of the image; for example, 300 KB of JPEG becomes about
        /// 400 KB of text. On success, the server's stored path is fetched and written to both
        /// GlobalConstants.UserImageUrl and the local user. This is skipped when no local user
        /// matches userId.
        /// </summary>
        async Task UploadPic(byte[] imageArray)
        {
            var base64Image = $"{GlobalConstants.Base64Prefix}{Convert.ToBase64String(imageArray)}";
            var imageResponse = await _authenticationService.UploadUserImage(base64Image);
            if (imageResponse.isSuccess)
            {
                var user = await _userDbService.GetAsync(userId);
                await ShowToastMessage.Invoke(imageResponse.data.Message);
                if (user != null)
                {
                    var pathResponse = await _authenticationService.GetUserImage();
                    if (pathResponse.isSuccess)
                    {
                        GlobalConstants.UserImageUrl = pathResponse.data.Path;
                        user.Profile_Image = pathResponse.data.Path;
                        await _userDbService.UpdateAsync(user);
                    }
                    else
                    {
                        await ShowToastMessage.Invoke(pathResponse.error?.errorDescription);
                    }
                }
                    
            }
            else
            {
                // The size-limit alert depends only on the server's error text containing
                // GlobalConstants.payloadLarge. After it, the previous picture is restored in
                // either case.
                if (imageResponse.error.error.Contains(GlobalConstants.payloadLarge))
                {
                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl,Translations.Translations.picLimitLbl, Translations.Translations.OKLbl);
                }
                // Restores the last known remote picture when there is one. Otherwise it falls
                // back to the default icon and toasts a generic error.
                if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl))
                {
                    UserPlaceholderSource = ImageSource.FromFile("loader.gif");
                    UserSource = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));
                }
                else
                {
                    UserSource = ImageSource.FromFile("UserIcon");
                    UserPlaceholderSource = ImageSource.FromFile("");
                    await ShowToastMessage.Invoke(Translations.Translations.wrongLbl);
                }
            }
        }

        /// <summary>
        /// Uploads a MediaFile as is, without cropping. It shows the picture first, then uploads it
        /// as base64 with IsLoading set around the call. The success path matches UploadPic, and
        /// both failure branches end with the generic error toast.
        /// </summary>
        async Task HandleFile(MediaFile file)
        {
            if (file != null)
            {
                byte[] imageArray;

                using (var memoryStream = new MemoryStream())
                {
                    // CopyTo is synchronous and reads the whole file into memory before the base64
                    // conversion.
                    file.GetStream().CopyTo(memoryStream);
                    imageArray = memoryStream.ToArray();
                    UserSource = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(imageArray);
                    });

                    var base64Image = $"{GlobalConstants.Base64Prefix}{Convert.ToBase64String(imageArray)}";
                    IsLoading = true;
                    var imageResponse = await _authenticationService.UploadUserImage(base64Image);
                    IsLoading = false;
                    if (imageResponse.isSuccess)
                    {
                        var user = await _userDbService.GetAsync(userId);
                        await ShowToastMessage.Invoke(imageResponse.data.Message);
                        if (user != null)
                        {
                            var pathResponse = await _authenticationService.GetUserImage();
                            if (pathResponse.isSuccess)
                            {
                                GlobalConstants.UserImageUrl = pathResponse.data.Path;
                                user.Profile_Image = pathResponse.data.Path;
                                await _userDbService.UpdateAsync(user);
                                // Returning from inside the using block still disposes the
                                // MemoryStream. The preview is unaffected, because its factory
                                // reads from imageArray.
                                return;
                            }
                            else
                            {
                                await ShowToastMessage.Invoke(pathResponse.error?.errorDescription);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // On failure the preview is replaced with the previous remote picture or
                        // the default icon, so the picture that failed to upload is not left on
                        // screen.
                        if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl))
                        {
                            UserPlaceholderSource = ImageSource.FromFile("loader.gif");
                            UserSource = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));
                        }
                        else
                        {
                            UserSource = ImageSource.FromFile("UserIcon");
                            UserPlaceholderSource = ImageSource.FromFile("");
                        }
                        await ShowToastMessage.Invoke(Translations.Translations.wrongLbl);
                    }
                }
            }
        }
    }
}
