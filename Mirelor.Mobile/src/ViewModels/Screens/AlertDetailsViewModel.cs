/*
 * Drives the alert details screen: it loads one alert, turns it into a flat list of display rows,
 * and lets the user post, edit and delete comments on it. GetOfflineAlertDetails fills the list
 * from the local database first and, when a connection exists, calls ReloadData, which runs
 * GetAlertDetails against the issues service and replaces the whole list. State shared with other
 * screens passes through GlobalConstants: AlertId and InstanceId are written by each load and read
 * by the comment and assign actions, and CommentId marks an edit in progress. Editing takes two
 * steps: selecting one's own comment row stores its id through HandleUpdate, and the next
 * SendComment sees that id and updates instead of posting.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.Views.Screens;
using Xamarin.Forms;

namespace Mirelor.Mobile.ViewModels.Screens
{
    public class AlertDetailsViewModel : BaseViewModel
    {
        #region -- Private Field(s) --

        /// <summary>
        /// Remote calls for alert details and comments; used only while the device reports a
        /// connection.
        /// </summary>
        readonly IIssuesService _issuesService;
        /// <summary>
        /// Local cache services below are read by GetOfflineAlertDetails; the comment cache is also
        /// kept in step after a successful edit or delete.
        /// </summary>
        readonly IDbService<AlertData> _alertsDbService;
        readonly IDbService<Rule> _ruleDbService;
        readonly IDbService<Instance> _instanceDbService;
        readonly IDbService<Customer> _customerDbService;
        readonly IDbService<UserList> _userDbService;
        readonly IDbService<AlertComment> _commentsDbService;

        /// <summary>
        /// Current user's id, read once when the view model is built; rows whose UserId matches it
        /// are the only ones that open the edit/delete sheet.
        /// </summary>
        string userId = Application.Current.Properties["userId"] as string;
        /// <summary>
        /// Assignee or commenter name worked out for each comment in the offline loop.
        /// </summary>
        string userName = string.Empty;

        /// <summary>
        /// Image picked for the row being built; it is reassigned for the assignee row and again
        /// for each comment row.
        /// </summary>
        ImageSource userImage;
        /// <summary>
        /// Set from each action sheet answer; an answer that is neither Edit nor Delete is Cancel.
        /// </summary>
        CommentTypes commentTypes;

        private bool _isTopBarLoader;
        private bool _isDownArrow;

        private ObservableCollection<AlertDetails> _alertDetails;
        private ObservableCollection<AlertComment> _alertComments;

        private string _assignedStatus;
        private string _commentText;
        private string _messageAlert;
        private string _ruleName;
        private string _instanceName;

        private bool _isCommentsVisible;
        private string _commentSource;
        private string _commentsLabel;

        private ImageSource _userIconImg;
        private Color _enableColor;
        private bool _isClosed;

        /// <summary>
        /// Backing field for the tapped row in the details list; see SelectedAlertItem for what a
        /// tap triggers.
        /// </summary>
        private AlertDetails _selectedAlertItem;

        #endregion

        #region -- Public Properties --

        public bool IsTopBarLoader
        {
            get => _isTopBarLoader;
            set
            {
                _isTopBarLoader = value;
                RaisePropertyChanged(() => IsTopBarLoader);
            }
        }

        public bool IsDownArrow
        {
            set
            {
                _isDownArrow = value;
                RaisePropertyChanged(() => IsDownArrow);
            }
            get => _isDownArrow;
        }

        public ObservableCollection<AlertDetails> AlertDetails
        {
            get => _alertDetails;

            set
            {
                _alertDetails = value;
                RaisePropertyChanged(() => AlertDetails);
            }
        }

        public ObservableCollection<AlertComment> AlertComments
        {
            get => _alertComments;

            set
            {
                _alertComments = value;
                RaisePropertyChanged(() => AlertComments);
            }
        }

        public string AssignedStatus
        {
            get => _assignedStatus;

            set
            {
                _assignedStatus = value;
                RaisePropertyChanged(() => AssignedStatus);
            }
        }

        public string CommentText
        {
            get => _commentText;

            set
            {
                _commentText = value;
                RaisePropertyChanged(() => CommentText);
            }
        }

        public string MessageAlert
        {
            get => _messageAlert;

            set
            {
                _messageAlert = value;
                RaisePropertyChanged(() => MessageAlert);
            }
        }

        public string RuleName
        {
            get => _ruleName;

            set
            {
                _ruleName = value;
                RaisePropertyChanged(() => RuleName);
            }
        }

        public string InstanceName
        {
            get => _instanceName;

            set
            {
                _instanceName = value;
                RaisePropertyChanged(() => InstanceName);
            }
        }

        public bool IsCommentsVisible
        {
            get => _isCommentsVisible;
            set
            {
                _isCommentsVisible = value;
                RaisePropertyChanged(() => IsCommentsVisible);
            }
        }

        public string CommentSource
        {
            get => _commentSource;
            set
            {
                _commentSource = value;
                RaisePropertyChanged(() => CommentSource);
            }
        }

        public string CommentsLabel
        {
            set
            {
                _commentsLabel = value;
                RaisePropertyChanged(() => CommentsLabel);
            }
            get => _commentsLabel;
        }

        public ImageSource UserIconImg
        {
            get => _userIconImg;
            set
            {
                _userIconImg = value;
                RaisePropertyChanged(() => UserIconImg);
            }
        }

        public Color EnableColor
        {
            set
            {
                _enableColor = value;
                RaisePropertyChanged(() => EnableColor);
            }
            get => _enableColor;
        }

        public bool IsClosed
        {
            get => _isClosed;
            set
            {
                _isClosed = value;
                RaisePropertyChanged(() => IsClosed);
            }
        }

        /// <summary>
        /// Bound to the list selection. Setting the same row again is ignored, so a row tapped
        /// twice in a row does not reopen the sheet unless the selection changes in between.
        /// </summary>
        public AlertDetails SelectedAlertItem
        {
            get => _selectedAlertItem;
            set
            {
                if (_selectedAlertItem != value)
                {
                    _selectedAlertItem = value;
                    RaisePropertyChanged(() => SelectedAlertItem);
                    // Detail rows and the comments header carry no UserId, so only comment rows
                    // written by the current user reach CommentOperations; other users' comments
                    // are selectable but do nothing.
                    if (_selectedAlertItem != null && !string.IsNullOrEmpty(_selectedAlertItem.UserId)
                        && _selectedAlertItem.UserId.Equals(userId))
                    {
                        CommentOperations(_selectedAlertItem.CommentId, _selectedAlertItem.Desc);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// All dependencies come in through the constructor; nothing is loaded here, so a caller
        /// has to run GetOfflineAlertDetails or GetAlertDetails before the lists hold any data.
        /// </summary>
        public AlertDetailsViewModel(IIssuesService issuesService, IDbService<AlertData> alertsDbService, IDbService<Rule> ruleDbService, 
            IDbService<Instance> instanceDbService, IDbService<Customer> customerDbService, IDbService<UserList> userDbService,
            IDbService<AlertComment> commentsDbService)
        {
            _issuesService = issuesService;
            _alertsDbService = alertsDbService;
            _instanceDbService = instanceDbService;
            _ruleDbService = ruleDbService;
            _customerDbService = customerDbService;
            _userDbService = userDbService;
            _commentsDbService = commentsDbService;

            // Starts with the comments section collapsed, matching the state HandleComment sets
            // when it hides the section.
            CommentsLabel = Translations.Translations.CheckCommentLbl;
            CommentSource = "UpArrow.png";
            UserIconImg = ImageSource.FromFile("UserIcon");

            // Clears this shared flag each time the details screen's view model is created.
            GlobalConstants.IsFromMainPage = false;
        }

        #region --Commands--

        /// <summary>
        /// Each read of these command properties builds a new Command around the private handler.
        /// </summary>
        public ICommand AssignCommand => new Command(() => NavigateAssign());

        private async void NavigateAssign()
        {
            if (CheckConnectivity.IsConnected())
            {
                // The assign screen gets the instance id saved by the last load of the details,
                // online or from the cache.
                await Application.Current.MainPage.Navigation.PushAsync(new AssignView(GlobalConstants.InstanceId));
            }
            else
            {
                // Offline, the assign screen is not opened; only the no-connection dialog is
                // shown.
                await DisplayAlertDialog(Translations.Translations.MirelorLbl, Translations.Translations.NoConnectionTxt,
                                Translations.Translations.OKLbl);
            }
        }

        public ICommand GoBackCommand => new Command(() => GoBack());

        /// <summary>
        /// Back navigation depends on how the screen was reached, as recorded in shared flags.
        /// </summary>
        private async void GoBack()
        {
            // Reached from the main activity: the navigation root is replaced with a fresh tabs
            // page instead of popping, and the flag is reset so later back presses take the normal
            // path.
            if (GlobalConstants.IsFromMainActivity)
            {
                GlobalConstants.IsFromMainActivity = false;
                Application.Current.MainPage = new NavigationPage(new TabsView());
            }
            else if(GlobalConstants.IsNotification)
            {
                // Opened from a notification: the stack is popped to its root, not just one page.
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        public ICommand HandleCommentsCommand => new Command(() => HandleComment());

        /// <summary>
        /// Toggles the comments section; the arrow image and label always change together with
        /// IsCommentsVisible, so the three stay in step.
        /// </summary>
        private void HandleComment()
        {
            if (IsCommentsVisible)
            {
                IsCommentsVisible = false;
                CommentSource = "UpArrow.png";
                CommentsLabel = Translations.Translations.CheckCommentLbl;
            }
            else
            {
                IsCommentsVisible = true;
                CommentSource = "downArrow.png";
                CommentsLabel = Translations.Translations.CommentLbl;
            }
        }

        /// <summary>
        /// Runs when the user taps one of their own comment rows; the sheet offers Edit and Delete
        /// with Cancel as the cancel button.
        /// </summary>
        private async void CommentOperations(string commentId, string comment)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(Translations.Translations.MirelorLbl,
                Translations.Translations.CancelBtn, null, new[] { Translations.Translations.EditTxt, Translations.Translations.DeleteLbl });
               

            // Compared with the translated button labels, so these checks follow the current
            // language; the action sheet returns the label text, not an index. A dismissed sheet
            // answers null and, like Cancel, does nothing.
            commentTypes = CommentTypes.Cancel;
            if (action == Translations.Translations.CancelBtn)
            {
                commentTypes = CommentTypes.Cancel;
            }
            else if (action == Translations.Translations.EditTxt)
            {
                commentTypes = CommentTypes.Edit;
            }
            else if (action == Translations.Translations.DeleteLbl)
            {
                commentTypes = CommentTypes.Delete;
            }

            // Edit only loads the text into the input and remembers the id; nothing is sent until
            // SendComment. Delete goes to the server at once.
            switch (commentTypes)
            {
                case CommentTypes.Edit:
                    HandleUpdate(commentId, comment);
                    break;
                case CommentTypes.Delete:
                    await DeleteComment(commentId);
                    break;

                case CommentTypes.Cancel:
                    break;
            }
        }

        /// <summary>
        /// Fills the comment input with the existing text and stores the id in
        /// GlobalConstants.CommentId, which makes the next HandleCommentOperation call
        /// UpdateComment instead of PostComment.
        /// </summary>
        public void HandleUpdate(string commentId, string comment)
        {
            CommentText = comment;
            GlobalConstants.CommentId = commentId;
        }

        /// <summary>
        /// Deletes on the server first; the cached copy is removed only after the server reports
        /// success, and the list is then rebuilt from the service.
        /// </summary>
        private async Task DeleteComment(string commentId)
        {
            var response = new ServiceResponse<CommentResponse>();

            try
            {
                if (CheckConnectivity.IsConnected())
                {
                    IsLoading = true;

                    response = await _issuesService.DeleteComment(commentId);

                    IsLoading = false;

                    if (response.isSuccess)
                    {
                        // Clears any text left in the input, such as an edit that was started on
                        // this comment.
                        CommentText = string.Empty;

                        await DisplayToastMessage(Translations.Translations.DelMsg);

                        // The comment may not be in the local cache, so the delete is skipped when
                        // the lookup finds nothing.
                        var model = await _commentsDbService.GetAsync(commentId);

                        if (model != null)
                        {
                            await _commentsDbService.DeleteAsync(model);
                        }

                        // ReloadData is async void, so this method returns before the reload has
                        // finished rebuilding the list.
                        ReloadData(GlobalConstants.AlertId);

                    }
                    else
                    {
                        // A failed response shows the server's error description; the cache and
                        // the list are left unchanged.
                        await DisplayAlertDialog(Translations.Translations.Label_Error, response.error.errorDescription,
                                Translations.Translations.OKLbl);
                    }
                }
                else
                {
                    CommentText = string.Empty;

                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl,
                        Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                // An exception clears IsLoading, so the loader does not stay visible after a
                // failure. The same pattern appears in UpdateComment and PostComment.
                IsLoading = false;

                ErrorHelper.Write(ex);
            }
        }

        /// <summary>
        /// Sends CommentText as the new body of the comment, so CommentText must still hold the
        /// edited text when this runs.
        /// </summary>
        private async Task UpdateComment(string commentId)
        {
            var response = new ServiceResponse<CommentResponse>();

            try
            {
                IsLoading = true;

                response = await _issuesService.UpdateComment(commentId, CommentText);

                // The edit marker is cleared as soon as the call returns, whether or not it
                // succeeded, so the next send after a failed edit posts a new comment.
                GlobalConstants.CommentId = string.Empty;

                IsLoading = false;

                if (response.isSuccess)
                {
                    await DisplayToastMessage(Translations.Translations.editMsg);

                    var model = await _commentsDbService.GetAsync(commentId);

                    if (model != null)
                    {
                        // Copies the new text into the cached row before CommentText is cleared
                        // below; reversing these steps would store an empty comment locally.
                        model.Comment_Data = CommentText;

                        await _commentsDbService.UpdateAsync(model);
                    }

                    CommentText = string.Empty;

                    ReloadData(GlobalConstants.AlertId);

                }
                else
                {
                    await DisplayAlertDialog(Translations.Translations.Label_Error, response.error.errorDescription,
                                Translations.Translations.OKLbl);
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;

                ErrorHelper.Write(ex);
            }
        }

        /// <summary>
        /// Send button handler; it chooses between editing and posting.
        /// </summary>
        public ICommand SendComment => new Command(async () => await HandleCommentOperation());

        /// <summary>
        /// Offline, the input is cleared but GlobalConstants.CommentId is left as it was, so an
        /// edit in progress stays pending for the next send.
        /// </summary>
        async Task HandleCommentOperation()
        {
            if (CheckConnectivity.IsConnected())
            {
                // Whitespace-only input counts as empty and shows the validation message instead
                // of calling the service.
                if (!string.IsNullOrWhiteSpace(CommentText))
                {
                    // A non-empty CommentId means HandleUpdate ran earlier, so the text replaces
                    // that comment instead of becoming a new one.
                    if (!string.IsNullOrEmpty(GlobalConstants.CommentId))
                    {
                        await UpdateComment(GlobalConstants.CommentId);

                    }
                    else
                    {
                        await PostComment();
                    }
                }
                else
                {
                    await DisplayAlertDialog(Translations.Translations.MirelorLbl, Translations.Translations.CommentVal,
                                Translations.Translations.OKLbl);
                }
            }
            else
            {
                CommentText = string.Empty;

                await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl,
                    Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);
            }
        }

        /// <summary>
        /// Posts a new comment on the alert recorded in GlobalConstants.AlertId by the last load.
        /// Unlike edit and delete, nothing is written to the local cache; the new comment appears
        /// through the online reload.
        /// </summary>
        public async Task PostComment()
        {
            var response = new ServiceResponse<CommentResponse>();

            try
            {
                IsLoading = true;

                response = await _issuesService.PostComment(GlobalConstants.AlertId, CommentText);

                IsLoading = false;

                if (response.isSuccess)
                {
                    CommentText = string.Empty;

                    // The toast text comes from the server response, not from the translations.
                    await DisplayToastMessage(response.data.Message);

                    ReloadData(GlobalConstants.AlertId);

                }
                else
                {
                    await DisplayAlertDialog(Translations.Translations.Label_Error, response.error.errorDescription,
                                Translations.Translations.OKLbl);
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;

                ErrorHelper.Write(ex);
            }
        }

        #endregion

        #region --Get AlertDetails--

        /// <summary>
        /// Online load: builds the row list in a fixed order of customer, priority, assignee,
        /// description, created, updated, and then, if the alert has comments, a header row
        /// followed by one row per comment. Any exception is logged and the screen keeps whatever
        /// had been set before it was thrown.
        /// </summary>
        public async Task GetAlertDetails(string alertId)
        {
            try
            {
                var response = await _issuesService.GetAlertDetails(alertId);

                // These ids are read later by the comment actions and the assign screen, so each
                // load refreshes them.
                GlobalConstants.AlertId = response.data.task.UID_Alert;

                GlobalConstants.InstanceId = response.data.task.UID_Instance;

                TaskDetail model = response.data.task;

                AlertComments = new ObservableCollection<AlertComment>(response.data.task.AlertComments);


                RuleName = model.Rule.Name_Rule;
                InstanceName = model.Instance.Name_Instance;

                // A new collection replaces the old one, so each reload rebuilds every row.
                AlertDetails = new ObservableCollection<AlertDetails>();

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.Label_Customer,
                    ImgHeight = 40,
                    ImgWidth = 40,
                    IsImage = true,
                    ImgSource = ImageSource.FromFile("CustAvatar"),
                    Desc = model.Instance.Customer.Name_Customer
                });

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.PriorityLbl,
                    ImgHeight = 20,
                    ImgWidth = 20,
                    IsImage = true,
                    ImgSource = ImageSource.FromFile(model.Rule.StatusIcon),
                    Desc = model.Rule.Priorities[0].Name_Priority
                });

                if (model.User != null)
                {
                    // Recorded for other screens; it is cleared to an empty string when the alert
                    // has no assignee.
                    GlobalConstants.AssignedUserId = model.User.UID_User;

                    // Image choice for the assignee: the current user's own cached image URL when
                    // the assignee is this user, else the assignee's profile image, else the
                    // bundled icon. UserIconImg takes the same image so the assignee icon bound
                    // outside the list matches the row.
                    if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl) && userId.Equals(model.User.UID_User))
                    {
                        userImage = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));

                        UserIconImg = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));
                    }
                    else if (!string.IsNullOrEmpty(model.User.Profile_Image))
                    {
                        userImage = ImageSource.FromUri(new Uri(model.User.Profile_Image));

                        UserIconImg = ImageSource.FromUri(new Uri(model.User.Profile_Image));
                    }
                    else
                    {
                        userImage = ImageSource.FromFile("UserIcon");

                        UserIconImg = ImageSource.FromFile("UserIcon");
                    }


                    await _userDbService.GetAsync(response.data.task.User.UID_User);

                    // This status may still be replaced further down when the alert is closed.
                    AssignedStatus = Translations.Translations.AssignedLbl;

                    AlertDetails.Add(new AlertDetails
                    {
                        IsExpand = true,
                        DesignMargin = new Thickness(0, 10, 0, 10),
                        IsLine = true,
                        IsUserName = false,
                        Title = Translations.Translations.AssigneLblTxt,
                        ImgHeight = 30,
                        ImgWidth = 30,
                        IsImage = true,
                        ImgSource = userImage,
                        Desc = model.User.First_Name + " " + model.User.Last_Name
                    });
                }
                else
                {
                    userImage = ImageSource.FromFile("UserIcon");

                    UserIconImg = ImageSource.FromFile("UserIcon");

                    GlobalConstants.AssignedUserId = string.Empty;

                    AssignedStatus = Translations.Translations.NotAssignedLbl;

                    AlertDetails.Add(new AlertDetails
                    {
                        IsExpand = true,
                        DesignMargin = new Thickness(0, 10, 0, 10),
                        IsLine = true,
                        IsUserName = false,
                        Title = Translations.Translations.AssigneLblTxt,
                        ImgHeight = 30,
                        ImgWidth = 30,
                        IsImage = true,
                        ImgSource = UserIconImg,
                        Desc = Translations.Translations.NoUserLbl
                    });
                }

                // Created and updated times go through DateTimeWithZone with the device's local
                // zone before formatting.
                DateTimeWithZone createdDateTime = new DateTimeWithZone(model.Created_Date, TimeZoneInfo.Local);
                DateTimeWithZone updateDateTime = new DateTimeWithZone(model.Updated_Date, TimeZoneInfo.Local);

                string createdDate = createdDateTime.CurrentDateTime.ToString(GlobalConstants.GeneralDateTimeFormat);
                string updateDate = updateDateTime.CurrentDateTime.ToString(GlobalConstants.GeneralDateTimeFormat);


                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.DescriptionLbl,
                    IsImage = false,
                    Desc = model.Rule.Description_Rule
                });

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.CreatedLbl,
                    IsImage = false,
                    Desc = createdDate
                });

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.UpdatedLbl,
                    IsImage = false,
                    Desc = updateDate
                });

                // A closed alert sets AssignedStatus to the closed label, overriding the assigned
                // or not-assigned label set above, and turns IsClosed and IsDownArrow false with
                // the grey colour; an open alert sets both true.
                if (model.Status == (int)AlertStatusType.Closed)
                {
                    IsClosed = false;
                    AssignedStatus = Translations.Translations.ClosedLbl;
                    IsDownArrow = false;
                    EnableColor = Color.FromHex("#A9A9A9");
                }
                else
                {
                    IsClosed = true;
                    IsDownArrow = true;
                    EnableColor = Color.FromHex("#ebebeb");
                }


                if (AlertComments.Any())
                {
                    // Header row for the comments; IsExpand is false and it has no UserId, so
                    // selecting it does nothing.
                    AlertDetails.Add(new AlertDetails
                    {
                        CommentTitle = Translations.Translations.CommentLbl,
                        IsUserName = true,
                        IsExpand = false,
                        IsLine = false
                    });


                    foreach (var comment in AlertComments)
                    {
                        // A comment shows its author's profile image when one is present,
                        // otherwise the bundled icon.
                        if (comment.User != null && !string.IsNullOrEmpty(comment.User.Profile_Image))
                        {
                            userImage = ImageSource.FromUri(new Uri(comment.User.Profile_Image));
                        }
                        else
                        {
                            userImage = ImageSource.FromFile("UserIcon");
                        }


                        DateTimeWithZone commentUpdateTime = new DateTimeWithZone(comment.Updated_Date, TimeZoneInfo.Local);

                        // CommentId and UserId carried on the row are what SelectedAlertItem and
                        // CommentOperations use to edit or delete it; EditText is set only for
                        // comments marked as edited.
                        AlertDetails.Add(new AlertDetails
                        {
                            CommentId = comment.UID_AlertComment,
                            IsExpand = true,

                            DesignMargin = new Thickness(0, 0, 0, 0),
                            ImgHeight = 30,
                            ImgWidth = 30,
                            IsImage = true,
                            ImgSource = userImage,
                            Desc = comment.Comment_Data,
                            EditText = comment.isEdited ? Translations.Translations.editedLbl : null,
                            CommentDateTime = commentUpdateTime.CurrentDateTime.ToString(GlobalConstants.CreatedDateTimeFormat),
                            IsLine = false,
                            UserId = comment.UID_User,
                            IsUserName = true,
                            Fullname = comment.User?.Fullname
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.Write(ex);
            }
        }

        /// <summary>
        /// Cached load: shows the alert from local storage, then refreshes online when connected.
        /// If any lookup or step throws, it falls back to the online load when connected, or,
        /// offline, shows the no-connection dialog and leaves the page.
        /// </summary>
        public async Task GetOfflineAlertDetails(string alertId)
        {
            try
            {
                // Stored before any lookup, so the comment actions point at this alert even when
                // the cache read fails.
                GlobalConstants.AlertId = alertId;
                // A missing cached alert makes the next line throw, which sends control to the
                // fallback in the catch block.
                var alertDetailsData = await _alertsDbService.GetAsync(alertId);
                GlobalConstants.InstanceId = alertDetailsData.UID_Instance;
                // The instance, rule and customer rows are each looked up by the alert id.
                var instanceData = await _instanceDbService.GetAsync(alertId);
                var ruleData = await _ruleDbService.GetAsync(alertId);
                var customerData = await _customerDbService.GetAsync(alertId);
                // All cached comments are read and then filtered in memory to those of this alert.
                var commentData = await _commentsDbService.GetAsync();
                var data = commentData.Where(x => x.UID_Alert.Equals(alertId));
                // The assignee comes from GlobalConstants.AssignedTo, so that value has to be set
                // before this method runs.
                var userData = await _userDbService.GetAsync(GlobalConstants.AssignedTo);

                RuleName = ruleData.Name_Rule;
                InstanceName = instanceData.Name_Instance;

                AlertDetails = new ObservableCollection<AlertDetails>();

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.Label_Customer,
                    ImgHeight = 40,
                    ImgWidth = 40,
                    IsImage = true,
                    ImgSource = ImageSource.FromFile("CustAvatar"),
                    Desc = customerData.Name_Customer
                });

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.PriorityLbl,
                    ImgHeight = 20,
                    ImgWidth = 20,
                    IsImage = true,
                    ImgSource = ImageSource.FromFile(ruleData.StatusIcon),
                    Desc = ruleData.PriorityText
                });

                // Same image order as the online load: own cached URL, then the profile image,
                // then the bundled icon.
                if (userData != null)
                {
                    if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl) && userId.Equals(userData.UID_User))
                    {
                        userImage = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));

                        UserIconImg = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));
                    }
                    else if (!string.IsNullOrEmpty(userData.Profile_Image))
                    {
                        userImage = ImageSource.FromUri(new Uri(userData.Profile_Image));

                        UserIconImg = ImageSource.FromUri(new Uri(userData.Profile_Image));
                    }
                    else
                    {
                        userImage = ImageSource.FromFile("UserIcon");

                        UserIconImg = ImageSource.FromFile("UserIcon");
                    }

                    GlobalConstants.AssignedUserId = userData.UID_User;

                    AssignedStatus = Translations.Translations.AssignedLbl;

                    AlertDetails.Add(new AlertDetails
                    {
                        IsExpand = true,
                        DesignMargin = new Thickness(0, 10, 0, 10),
                        IsLine = true,
                        IsUserName = false,
                        Title = Translations.Translations.AssigneLblTxt,
                        ImgHeight = 30,
                        ImgWidth = 30,
                        IsImage = true,
                        ImgSource = userImage,
                        Desc = userData.First_Name + " " + userData.Last_Name
                    });
                }
                else
                {
                    // No cached assignee: the assignee id is cleared and the row shows the bundled
                    // icon and the no-user label.
                    GlobalConstants.AssignedUserId = string.Empty;
                    AssignedStatus = Translations.Translations.NotAssignedLbl;
                    AlertDetails.Add(new AlertDetails
                    {
                        IsExpand = true,
                        DesignMargin = new Thickness(0, 10, 0, 10),
                        IsLine = true,
                        IsUserName = false,
                        Title = Translations.Translations.AssigneLblTxt,
                        ImgHeight = 30,
                        ImgWidth = 30,
                        IsImage = true,
                        ImgSource = ImageSource.FromFile("UserIcon"),
                        Desc = Translations.Translations.NoUserLbl
                    });
                }

                // Times come from the cached alert row and are formatted like the online ones.
                DateTimeWithZone createdDateTime = new DateTimeWithZone(alertDetailsData.Created_Date, TimeZoneInfo.Local);
                DateTimeWithZone updateDateTime = new DateTimeWithZone(alertDetailsData.Updated_Date, TimeZoneInfo.Local);

                string createdDate = createdDateTime.CurrentDateTime.ToString(GlobalConstants.GeneralDateTimeFormat);
                string updateDate = updateDateTime.CurrentDateTime.ToString(GlobalConstants.GeneralDateTimeFormat);

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.DescriptionLbl,
                    IsImage = false,
                    Desc = ruleData.Description_Rule
                });

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.CreatedLbl,
                    IsImage = false,
                    Desc = createdDate
                });

                AlertDetails.Add(new AlertDetails
                {
                    IsExpand = true,
                    DesignMargin = new Thickness(0, 10, 0, 10),
                    IsLine = true,
                    IsUserName = false,
                    Title = Translations.Translations.UpdatedLbl,
                    IsImage = false,
                    Desc = updateDate
                });


                // Same closed and open handling as the online load.
                if (alertDetailsData.Status == (int)AlertStatusType.Closed)
                {
                    IsClosed = false;
                    AssignedStatus = Translations.Translations.ClosedLbl;
                    IsDownArrow = false;
                    EnableColor = Color.FromHex("#A9A9A9");
                }
                else
                {
                    IsClosed = true;
                    IsDownArrow = true;
                    EnableColor = Color.FromHex("#ebebeb");
                }

                // The deferred filter is evaluated here and again in the loop below.
                if (data.Any())
                {
                    AlertDetails.Add(new AlertDetails
                    {
                        CommentTitle = Translations.Translations.CommentLbl,
                        IsUserName = true,
                        IsExpand = false,
                        IsLine = false
                    });

                    foreach (var comment in data)
                    {
                        _userDbService.GetAsync();

                        // The author is looked up in the cached user list; the row shows no name
                        // when the author is not cached.
                        var userModel = await _userDbService.GetAsync(comment.UID_User);

                        // Own comments start with the current user's cached image URL and others
                        // with the bundled icon; a cached profile image, when present, overrides
                        // both. Example: own comment, UserImageUrl set and cached profile image
                        // set gives the cached profile image.
                        if (!string.IsNullOrEmpty(GlobalConstants.UserImageUrl) && userId.Equals(comment.UID_User))
                        {
                            userImage = ImageSource.FromUri(new Uri(GlobalConstants.UserImageUrl));
                        }
                        else
                        {
                            userImage = ImageSource.FromFile("UserIcon");
                        }

                        // A comment whose user is not in the cache shows no name.
                        userName = string.Empty;
                        if (userModel != null)
                        {
                            userName = userModel.First_Name + " " + userModel.Last_Name;

                            if (!string.IsNullOrEmpty(userModel.Profile_Image))
                            {
                                userImage = ImageSource.FromUri(new Uri(userModel.Profile_Image));
                            }
                        }

                        DateTimeWithZone commentUpdateTime = new DateTimeWithZone(comment.Updated_Date, TimeZoneInfo.Local);

                        // Cached comment rows never set EditText, so the edited marker appears
                        // only after the online reload.
                        AlertDetails.Add(new AlertDetails
                        {
                            CommentId = comment.UID_AlertComment,
                            IsExpand = true,
                            DesignMargin = new Thickness(0, 0, 0, 0),
                            ImgHeight = 30,
                            ImgWidth = 30,
                            IsImage = true,
                            ImgSource = userImage,
                            Desc = comment.Comment_Data,
                            CommentDateTime = commentUpdateTime.CurrentDateTime.ToString(GlobalConstants.CreatedDateTimeFormat),
                            UserId = comment.UID_User,
                            IsLine = false,
                            IsUserName = true,
                            Fullname = userName
                        });
                    }

                }

                // When online, the cached rows are only shown until GetAlertDetails replaces the
                // collection with server data.
                if (CheckConnectivity.IsConnected())
                {
                    ReloadData(alertId);
                }
            }
            catch (Exception ex)
            {

                if (CheckConnectivity.IsConnected())
                {
                    ReloadData(alertId);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Translations.Translations.MirelorLbl,
                    Translations.Translations.NoConnectionTxt, Translations.Translations.OKLbl);

                    // Offline with no usable cache, the screen is closed after the dialog instead
                    // of staying empty.
                    await Application.Current.MainPage.Navigation.PopAsync();
                }

                ErrorHelper.Write(ex);
            }
        }

        /// <summary>
        /// async void wrapper so that non-async callers and the comment handlers can start an
        /// online reload without awaiting it; GetAlertDetails catches its own exceptions, so none
        /// leave this method.
        /// </summary>
        public async void ReloadData(string alertId)
        {
            await GetAlertDetails(alertId);
        }

        #endregion
    }
}
