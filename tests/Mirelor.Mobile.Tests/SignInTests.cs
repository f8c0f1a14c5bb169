/*
 * Drives sign-in, password and logout the way a user would: entries are filled and buttons clicked
 * by name on the main looper. Results are read from four places: Application.Current.Properties,
 * the app's SQLite file, the backend's seeded user records, and the dialogs and toasts the app
 * shows. SignIn and the user-tab helpers only start an action; callers wait for the page, dialog
 * or toast that follows. SignedIn returns a Phone already at the tabs, which the caller must
 * dispose. Other test classes reuse these helpers.
 */
using System.Linq;
using IO.Swagger;
using Mirelor.Mobile.Views;
using Mirelor.Mobile.Views.Screens;
using SQLite;
using Xamarin.Forms;
using Xunit;
using T = Mirelor.Mobile.Translations.Translations;

namespace Mirelor.Mobile.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Does not wait for the outcome. The fields and the click go in one post, so the click
        /// sees both values.
        /// </summary>
        internal static void SignIn(Phone phone, string email, string password)
        {
            var login = phone.WaitForPage<LoginMailView>();
            phone.OnMain(() =>
            {
                login.FindByName<Entry>("Email").Text = email;
                login.FindByName<Entry>("Password").Text = password;
                login.FindByName<Button>("Loginbtn").SendClicked();
            });
        }

        static void UpdatePassword(Phone phone, UpdatePasswordView update, string current, string fresh, string confirm) => phone.OnMain(() =>
        {
            update.FindByName<Entry>("OldPassword").Text = current;
            update.FindByName<Entry>("NewPassword").Text = fresh;
            update.FindByName<Entry>("ConfPassword").Text = confirm;
            update.FindByName<Button>("UpdatePasswordbtn").SendClicked();
        });

        /// <summary>
        /// The caller owns the returned Phone and must dispose it, which deletes its storage
        /// folder.
        /// </summary>
        internal static Phone SignedIn(string email = "anna@mirelor.test", string password = "Anna#2024")
        {
            var phone = new Phone();
            phone.Launch();
            SignIn(phone, email, password);
            phone.WaitForPage<TabsView>();
            return phone;
        }

        [Fact]
        public void SignsInWithEmailAndPassword()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                SignIn(phone, "anna@mirelor.test", "Anna#2024");

                phone.WaitForPage<TabsView>();
                Assert.Equal("u-anna", phone.OnMain(() => Application.Current.Properties["userId"]));
                Assert.NotNull(phone.OnMain(() => Application.Current.Properties["accessToken"]));
                using (var db = new SQLiteConnection(phone.DatabasePath))
                    Assert.Equal("anna@mirelor.test", db.Table<Models.User>().Single().Email_User);

                phone.AssertNoCrash();
            }
        }

        [Fact]
        public void SignInRejectsMissingOrWrongInputAndNoNetwork()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                // Each bad input gets its own dialog, which must be dismissed before the next try.
                // The order is: both fields empty, then an address without @, then an empty
                // password, then a wrong password answered by the backend, then no network.
                SignIn(phone, "", "");
                phone.Answer(T.AlertMessage_IDandPassword, T.Label_OK);
                SignIn(phone, "anna", "Anna#2024");
                phone.Answer(T.EmailVal, T.Label_OK);
                SignIn(phone, "anna@mirelor.test", "");
                phone.Answer(T.AlertMessage_Password, T.Label_OK);
                SignIn(phone, "anna@mirelor.test", "wrong");
                phone.Answer("The email or password is incorrect.", T.OKLbl);
                // The Phone constructor sets the network back to Internet, so this change ends
                // with the test.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                SignIn(phone, "anna@mirelor.test", "Anna#2024");
                phone.Answer(T.NoConnectionTxt, T.OKLbl);

                // After all the failures the app is still on login and holds no access token.
                Assert.IsType<LoginMailView>(phone.CurrentPage);
                Assert.False(phone.OnMain(() => Application.Current.Properties.ContainsKey("accessToken")));
            }
        }

        [Fact]
        public void TemporaryPasswordIsChangedBeforeTheTabs()
        {
            using (var phone = SignedIn())
            {
                // Change password opened from the User tab and left unsaved.
                var tabs = phone.WaitForPage<TabsView>();
                ChooseUserOption(phone, tabs, T.changePasswordTxt);
                phone.WaitForPage<UpdatePasswordView>();
                Android.App.Launcher.PressBack();
                phone.WaitForPage<TabsView>();
                // Logging out hands the same process and storage to carla for the next sign-in.
                LogOut(phone, tabs);

                // Leaving the forced page and signing in again brings it back.
                SignIn(phone, "carla@mirelor.test", "Temp1234");
                // carla's seeded password is temporary, so signing in lands on the update page
                // instead of the tabs.
                var left = phone.WaitForPage<UpdatePasswordView>();
                Android.App.Launcher.PressBack();
                phone.WaitForPage<LoginMailView>();
                SignIn(phone, "carla@mirelor.test", "Temp1234");
                // Waits for a new UpdatePasswordView instance, since the one left earlier could
                // still be reported as current.
                var update = phone.WaitFor(() => phone.CurrentPage is UpdatePasswordView page && page != left ? page : null, "the update page again");
                // The confirmation differs from the new password, so the app only shows the
                // mismatch toast and stays on the page.
                UpdatePassword(phone, update, "Temp1234", "Carla#2025", "Carla#2024");
                phone.WaitForToast(T.confPwdAlert);
                phone.OnMain(() =>
                {
                    update.FindByName<Entry>("ConfPassword").Text = "Carla#2025";
                    update.FindByName<Button>("UpdatePasswordbtn").SendClicked();
                });

                phone.WaitForPage<TabsView>();
                var carla = Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == "u-carla");
                // The backend record now holds the new password and no longer marks it as
                // temporary.
                Assert.Equal("Carla#2025", (string)carla["password"]);
                Assert.False((bool)carla["isTempPassword"]);
            }
        }

        [Fact]
        public void ForgotPasswordSendsATemporaryOne()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                var login = phone.WaitForPage<LoginMailView>();
                // The forgot-password button is found by its text, as the test does not reach it
                // by name.
                phone.OnMain(() => Phone.Find<Button>(login, b => b.Text == T.Label_ForgotPassword).SendClicked());
                var forgot = phone.WaitForPage<ForgotView>();
                phone.OnMain(() =>
                {
                    // "bram@" has no domain, so the email check stops the request with a dialog.
                    forgot.FindByName<Entry>("Email").Text = "bram@";
                    forgot.FindByName<Button>("ForgotPasswordbtn").SendClicked();
                });
                phone.Answer(T.EmailVal, T.OKLbl);
                phone.OnMain(() =>
                {
                    forgot.FindByName<Entry>("Email").Text = "bram@mirelor.test";
                    forgot.FindByName<Button>("ForgotPasswordbtn").SendClicked();
                });

                phone.WaitForToast(T.PassChangedMsg);
                phone.WaitForPage<LoginMailView>();
                // The backend records a mail addressed to bram, and bram's account is flagged as
                // having a temporary password.
                Assert.Contains(Backend.Current.Mails, m => m.StartsWith("bram@mirelor.test"));
                Assert.True((bool)Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == "u-bram")["isTempPassword"]);
            }
        }

        internal static ListView UserOptions(Phone phone, TabsView tabs)
        {
            // The tap goes to the image's parent view; Phone.Tap fires only the tap recognizers of
            // the view it is given.
            phone.Tap(tabs.FindByName<Image>("User_Image").Parent as View);
            return phone.WaitFor(() => Phone.Find<ListView>(tabs, l => l.ItemsSource is System.Collections.ObjectModel.ObservableCollection<Models.UserOptions>), "the user options");
        }

        /// <summary>Chooses an option of the User tab by its text.</summary>
        internal static void ChooseUserOption(Phone phone, TabsView tabs, string option)
        {
            var options = UserOptions(phone, tabs);
            // Setting SelectedItem is how a choice is made here. Single throws if no option, or
            // more than one, has this text.
            phone.OnMain(() => options.SelectedItem = ((System.Collections.Generic.IEnumerable<Models.UserOptions>)options.ItemsSource).Single(o => o.OptionName == option));
        }

        /// <summary>
        /// Stops at the confirmation, without waiting for login, so a caller can hold the database
        /// while the logout runs.
        /// </summary>
        static void StartLogOut(Phone phone, TabsView tabs)
        {
            UserOptions(phone, tabs);
            phone.OnMain(() => Phone.Find<Button>(tabs, b => b.Text == T.LogoutTxt).SendClicked());
            phone.Answer(T.LogoutConfirmMsg, T.OKLbl);
        }

        static void LogOut(Phone phone, TabsView tabs)
        {
            StartLogOut(phone, tabs);
            phone.WaitForPage<LoginMailView>();
        }

        [Fact]
        public void ChangesPasswordFromTheUserTab()
        {
            using (var phone = SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                ChooseUserOption(phone, tabs, T.changePasswordTxt);
                var update = phone.WaitForPage<UpdatePasswordView>();
                UpdatePassword(phone, update, "Anna#2024", "Anna#2025", "Anna#2025");

                phone.WaitForToast(T.PassUpdatedMsg);
                // Changing the password returns to the very same TabsView instance rather than a
                // new one.
                Assert.Same(tabs, phone.WaitForPage<TabsView>());
                Assert.Equal("Anna#2025", (string)Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == "u-anna")["password"]);
            }
        }

        [Fact]
        public void LogsOutRemovingThePushTokenAndLocalData()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                phone.OnMain(() => Firebase.Iid.FirebaseInstanceId.Instance.RefreshToken());
                var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
                SignIn(phone, "anna@mirelor.test", "Anna#2024");
                var tabs = phone.WaitForPage<TabsView>();
                var anna = Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == "u-anna");
                phone.WaitFor(() => anna["pushTokens"]?.Any(t => (string)t == token), "the push token on the backend");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                {
                    phone.WaitFor(() => db.Table<Models.CustomerDataResponse>().Any(), "the cached customers");
                    // With the storage busy for a moment, the login page waits for the local data
                    // to be cleared.
                    phone.Settle();
                    // "begin immediate" takes SQLite's write lock on the app's file, so the app's
                    // clearing of local data has to wait.
                    db.Execute("begin immediate");
                    StartLogOut(phone, tabs);
                    System.Threading.Thread.Sleep(400);
                    // 400 ms after confirming, the app has still not shown login. Once the commit
                    // at 635 releases the lock, login follows with the customer cache emptied.
                    Assert.IsNotType<LoginMailView>(phone.CurrentPage);
                    db.Execute("commit");
                    phone.WaitForPage<LoginMailView>();
                    Assert.Equal(0, db.Table<Models.CustomerDataResponse>().Count());
                }

                // Logging out also removes the push token from the backend user.
                Assert.Empty(anna["pushTokens"]);
                Assert.False(phone.OnMain(() => Application.Current.Properties.ContainsKey("accessToken")));
                // A relaunch on the same storage starts at login, so the session was not kept.
                Assert.Equal("LoginMailView", phone.Launch());
            }
        }

        [Fact]
        public void SignsInWithMicrosoft()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                var login = phone.WaitForPage<LoginMailView>();
                // Clicks the Microsoft button, expects the account chooser with exactly these
                // three choices in order, and taps one of them.
                void PickAccount(string button)
                {
                    phone.OnMain(() => login.FindByName<Button>("MSLoginbtn").SendClicked());
                    var chooser = phone.WaitFor(() => Dialogs.Shown.FirstOrDefault(d => d.Title == "Pick an account"), "the account chooser");
                    Assert.Equal(new[] { "bram@mirelor.test", "eva@contoso.test", "Cancel" }, chooser.Buttons);
                    phone.OnMain(() => chooser.Tap(button));
                }

                // Cancelling, and then picking an account with no linked user, each show a dialog
                // and leave the app on login. Only bram's account reaches the tabs.
                PickAccount("Cancel");
                phone.Answer("The sign-in was cancelled.", "Dismiss");
                Assert.IsType<LoginMailView>(phone.CurrentPage);
                PickAccount("eva@contoso.test");
                phone.Answer("No account is linked to this Microsoft user.", T.OKLbl);
                PickAccount("bram@mirelor.test");

                // The stored token is the one the app's calls carry, and the backend answers them.
                var tabs = phone.WaitForPage<TabsView>();
                Assert.Equal("u-bram", phone.OnMain(() => Application.Current.Properties["userId"]));
                var list = CustomerPerspectiveTests.List(phone, tabs);
                phone.WaitFor(() => CustomerPerspectiveTests.Shown(phone, list).Contains(T.Label_Customers + ": Acme Logistics"), "Bram's customers");
                phone.AssertNoCrash();
            }
        }

        [Fact]
        public void BackOnLoginAsksThenClosesTheApp()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                phone.WaitForPage<LoginMailView>();
                // Back on the login page asks first; answering Yes must end the app.
                Android.App.Launcher.PressBack();
                phone.Answer(T.exitLbl, T.YesLbl);

                phone.WaitFor(() => Android.App.Launcher.Ended, "the app to end");
            }
        }

        [Fact]
        public void ExpiredSessionReturnsToLogin()
        {
            using (var phone = SignedIn())
            {
                // After the backend forgets its tokens, the call made when the Issues tab is
                // opened must send the app back to login. It must also drop the stored access
                // token, so a relaunch starts at login too.
                Backend.Current.ForgetTokens();
                var tabs = phone.WaitForPage<TabsView>();
                phone.Tap(tabs.FindByName<Image>("Issues_Image").Parent as View);

                phone.WaitForPage<LoginMailView>();
                Assert.False(phone.OnMain(() => Application.Current.Properties.ContainsKey("accessToken")));
                Assert.Equal("LoginMailView", phone.Launch());
            }
        }
    }
}
