/*
 * Follows push messaging from the Firebase token to a tapped notification. A refreshed token lands
 * in the app's local token table, and after sign-in it appears in the backend user's pushTokens. A
 * delivered data message becomes a posted notification whose content intent carries
 * isFromNotification and the message as JSON. Tapping that notification opens the alert's details,
 * or only the tabs when there is no alertId. All but the first test start from
 * SignInTests.SignedIn, already at the tabs.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Firebase.Iid;
using Firebase.Messaging;
using IO.Swagger;
using Mirelor.Mobile.Android2.Helpers;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Views.Screens;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace Mirelor.Mobile.Tests
{
    public class PushTests
    {
        /// <summary>
        /// Polls the posted notifications on the main looper until one has this title. It fails
        /// after Phone's patience, with the device log in the message.
        /// </summary>
        static Notification Posted(Phone phone, string title) =>
            phone.WaitFor(() => NotificationManager.Instance.Posted.FirstOrDefault(n => n.Title == title), "the notification " + title);

        [Fact]
        public void RefreshedTokenIsStoredAndPostedAfterSignIn()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                // The refresh runs on the main looper like the platform callback; the new token is
                // then read back from Instance.Token.
                phone.OnMain(() => FirebaseInstanceId.Instance.RefreshToken());
                var first = FirebaseInstanceId.Instance.Token;
                using (var db = new SQLiteConnection(phone.DatabasePath))
                {
                    phone.WaitFor(() => db.Table<TokenModel>().FirstOrDefault()?.Token == first, "the stored token");
                    phone.OnMain(() => FirebaseInstanceId.Instance.RefreshToken());
                    // SingleOrDefault makes a second row throw inside WaitFor, so a refresh that
                    // adds a row instead of replacing it fails the test rather than waiting.
                    phone.WaitFor(() => db.Table<TokenModel>().SingleOrDefault()?.Token == FirebaseInstanceId.Instance.Token, "the refreshed token stored");
                }
                var token = FirebaseInstanceId.Instance.Token;
                phone.WaitFor(() => NotificationManager.Instance.Channels.Any(c => c.Id == FCMHelper.FirebaseNotificationService.CHANNEL_ID), "the notification channel");

                SignInTests.SignIn(phone, "anna@mirelor.test", "Anna#2024");
                var anna = Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == "u-anna");
                // pushTokens may be absent at first: the null from ?. just keeps the wait going.
                phone.WaitFor(() => anna["pushTokens"]?.Any(t => (string)t == token), "the token on the backend");
            }
        }

        [Fact]
        public void MessagesPostANotificationThatCarriesTheMessage()
        {
            using (var phone = SignInTests.SignedIn())
            {
                // The same map keys are used by every delivery below: id, title, body and, when
                // there is an alert, alertId.
                FirebaseMessaging.Deliver(new Dictionary<string, string> { ["id"] = "7", ["title"] = "Alert assigned", ["body"] = "Disk space low was assigned to you.", ["alertId"] = "a-1001" });
                var byIntent = Posted(phone, "Alert assigned");
                Assert.Equal("Disk space low was assigned to you.", byIntent.Text);
                // The extra carries the whole message as JSON, so id and alertId come back as
                // UniqueID and AlertID.
                Assert.True(byIntent.ContentIntent.Intent.GetBooleanExtra("isFromNotification", false));
                var message = JsonConvert.DeserializeObject<NotificationMessage>(byIntent.ContentIntent.Intent.GetStringExtra("data"));
                Assert.Equal(("7", "a-1001"), (message.UniqueID, message.AlertID));

                // Each of several messages keeps its own data, on Android 12 and later and before.
                foreach (var sdk in new[] { Android.OS.BuildVersionCodes.Tiramisu, Android.OS.BuildVersionCodes.R })
                {
                    // SdkInt is static and shared by every test.
                    Android.OS.Build.VERSION.SdkInt = sdk;
                    try
                    {
                        // Two messages are delivered back to back with ids like "8Tiramisu" and
                        // "9Tiramisu". Each notification must still open with its own id, not the
                        // other's.
                        FirebaseMessaging.Deliver(new Dictionary<string, string> { ["id"] = "8" + sdk, ["title"] = "Alert solved " + sdk, ["body"] = "Solved.", ["alertId"] = "a-1003" });
                        FirebaseMessaging.Deliver(new Dictionary<string, string> { ["id"] = "9" + sdk, ["title"] = "New alert " + sdk, ["body"] = "New.", ["alertId"] = "a-1002" });
                        foreach (var (title, id) in new[] { ("Alert solved " + sdk, "8" + sdk), ("New alert " + sdk, "9" + sdk) })
                            Assert.Equal(id, JsonConvert.DeserializeObject<NotificationMessage>(Posted(phone, title).ContentIntent.Intent.GetStringExtra("data")).UniqueID);
                    }
                    finally
                    {
                        // Puts the level back to Tiramisu even when an assertion fails, so later
                        // tests run on the same level.
                        Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Tiramisu;
                    }
                }
            }
        }

        [Fact]
        public void TappingTheNotificationOpensTheAlertAndBackReturnsToTheTabs()
        {
            using (var phone = SignInTests.SignedIn())
            {
                FirebaseMessaging.Deliver(new Dictionary<string, string> { ["id"] = "8", ["title"] = "Alert solved", ["body"] = "Backup failed was solved.", ["alertId"] = "a-1003" });
                // Clearing the log here means AssertNoCrash at the end covers only what follows
                // the tap.
                phone.OnMain(() => Android.Util.Log.Clear());
                phone.OnMain(Posted(phone, "Alert solved").Tap);

                var details = phone.WaitForPage<AlertDetailsView>();
                phone.WaitFor(() => AlertDetailsTests.Shown(phone, details).Contains(Translations.Translations.DescriptionLbl + ": Nightly backup did not finish"), "the alert");
                Assert.Equal("a-1003", GlobalConstants.AlertId);
                // The first ImageButton under the details page is clicked; the test expects it to
                // lead back to the tabs.
                phone.OnMain(() => Phone.Find<ImageButton>(details).SendClicked());
                phone.WaitForPage<TabsView>();
                phone.AssertNoCrash();
            }
        }

        [Fact]
        public void AMessageWithoutAlertOnlyOpensTheApp()
        {
            using (var phone = SignInTests.SignedIn())
            {
                FirebaseMessaging.Deliver(new Dictionary<string, string> { ["id"] = "9", ["title"] = "Welcome", ["body"] = "Mirelor is ready." });
                phone.OnMain(Posted(phone, "Welcome").Tap);

                // The tap must reach the launched activity with isFromNotification set, even
                // without an alertId.
                phone.WaitFor(() => Android.App.Launcher.Current.Intent.GetBooleanExtra("isFromNotification", false), "the app opened from the notification");
                Assert.IsType<TabsView>(phone.WaitForPage<TabsView>());
                // A short pause and a second check show that the app does not move on from the
                // tabs after the first look.
                System.Threading.Thread.Sleep(300);
                Assert.IsType<TabsView>(phone.CurrentPage);
            }
        }
    }
}
