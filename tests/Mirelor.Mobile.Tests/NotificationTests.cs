/*
 * Tests the notifications tab: listing, the empty state online and offline, opening a
 * notification's alert, deleting one, and clearing all from the toolbar. OpenNotifications taps
 * the tab and returns its list. Listed reads the sorted notification ids, with a null source
 * counted as empty. Kept reads the backend's notifications not flagged isDeleted, so deletions are
 * checked on the server side as well as on screen.
 */
using System.Collections.Generic;
using System.Linq;
using IO.Swagger;
using Mirelor.Mobile.Views.Screens;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using T = Mirelor.Mobile.Translations.Translations;
using Notification = Mirelor.Mobile.Models.NotificationList;

namespace Mirelor.Mobile.Tests
{
    public class NotificationTests
    {
        internal static ListView OpenNotifications(Phone phone, TabsView tabs)
        {
            // As in the issues tab, the tap goes to the image's parent view.
            phone.Tap(tabs.FindByName<Image>("Notifications_Image").Parent as View);
            return phone.WaitFor(() => Phone.Find<ListView>(tabs, l => l.StyleId == "NotificationList"), "the notifications");
        }

        internal static string[] Listed(Phone phone, ListView list) => phone.OnMain(() =>
            ((IEnumerable<Notification>)list.ItemsSource ?? Enumerable.Empty<Notification>()).Select(n => n.UID_Notification).OrderBy(n => n).ToArray());

        /// <summary>
        /// Reads only the backend data; flagged records count as deleted even if they stay in the
        /// array.
        /// </summary>
        static IEnumerable<string> Kept() =>
            Backend.Current.Data["notifications"].Where(n => !(bool)n["isDeleted"]).Select(n => (string)n["UID_Notification"]);

        [Fact]
        public void ListsTheNotificationsOfTheLastDays()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = OpenNotifications(phone, phone.WaitForPage<TabsView>());
                phone.WaitFor(() => Listed(phone, list).SequenceEqual(new[] { "n-1", "n-2" }), "the recent notifications");
            }
        }

        [Fact]
        public void ShowsNoDataWithoutNotifications()
        {
            // This user has no notifications, which gives the empty state.
            using (var phone = SignInTests.SignedIn("bram@mirelor.test", "Bram#2024"))
            {
                var tabs = phone.WaitForPage<TabsView>();
                OpenNotifications(phone, tabs);
                // The label's parent must be visible too, because a visible label inside a hidden
                // container would not be shown.
                phone.WaitFor(() => Phone.Find<Label>(tabs, l => l.Text == T.NoDataLbl && l.IsVisible && ((VisualElement)l.Parent).IsVisible), "the no-data label");

                // Offline, with nothing cached, the failed fetch also ends the top bar's loader.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                phone.Launch();
                tabs = phone.WaitForPage<TabsView>();
                // Waiting on the cached customers makes sure the offline start has settled before
                // the notifications tab is opened.
                var customers = CustomerPerspectiveTests.List(phone, tabs);
                phone.WaitFor(() => CustomerPerspectiveTests.Shown(phone, customers).Contains(T.Label_Customers + ": Acme Logistics"), "the cached customers");
                OpenNotifications(phone, tabs);
                // StartsWith allows for text added after NoDataLbl offline, such as the
                // no-internet suffix. The BGloader indicator must also have stopped.
                phone.WaitFor(() => Phone.Find<Label>(tabs, l => l.Text?.StartsWith(T.NoDataLbl) == true && l.IsVisible && ((VisualElement)l.Parent).IsVisible)
                    != null && !tabs.FindByName<ActivityIndicator>("BGloader").IsRunning, "the no-data label and no loader");
            }
        }

        [Fact]
        public void TappingANotificationOpensItsAlert()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = OpenNotifications(phone, phone.WaitForPage<TabsView>());
                phone.WaitFor(() => Listed(phone, list).Contains("n-2"), "the notification");
                phone.TapRow<Notification>(list, n => n.UID_Notification == "n-2");

                phone.WaitForPage<AlertDetailsView>();
                // Tapping n-2 must set the global alert id to its alert, a-1001, for the details
                // page.
                Assert.Equal("a-1001", Helpers.GlobalConstants.AlertId);
            }
        }

        [Fact]
        public void DeletesOneNotification()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = OpenNotifications(phone, phone.WaitForPage<TabsView>());
                phone.WaitFor(() => Listed(phone, list).Contains("n-1"), "the notification");
                // The row's Delete context action is looked up by its text and activated on the
                // main thread below.
                var delete = phone.WaitFor(() => phone.Cells(list).FirstOrDefault(c => (c.BindingContext as Notification)?.UID_Notification == "n-1")?
                    .ContextActions.FirstOrDefault(m => m.Text == T.DeleteLbl), "Delete on the notification");
                phone.OnMain(() => ((IMenuItemController)delete).Activate());

                phone.WaitForToast(T.NotifyDeleteMsg);
                // The backend must flag or drop n-1, and the list must then show only n-2.
                Assert.DoesNotContain("n-1", Kept());
                phone.WaitFor(() => Listed(phone, list).SequenceEqual(new[] { "n-2" }), "the list without it");
            }
        }

        [Fact]
        public void ClearsAllFromTheToolbar()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var list = OpenNotifications(phone, tabs);
                phone.WaitFor(() => Listed(phone, list).Any(), "the notifications");
                var edit = tabs.FindByName<Label>("NotificationEdit");
                // The Edit label must be enabled and show EditTxt before tapping, or the sheet may
                // not open.
                phone.WaitFor(() => edit.IsEnabled && edit.Text == T.EditTxt, "the Edit label");
                phone.Tap(edit);
                var sheet = phone.WaitForDialog();
                // ClearText is chosen from the action sheet that the Edit tap opens.
                phone.OnMain(() => sheet.Tap(T.ClearText));

                phone.WaitForToast("All notifications have been deleted.");
                // Only the signed-in user's notifications must be gone; notifications of other
                // users in the backend may remain.
                Assert.Empty(Kept().Where(n => Backend.Current.Data["notifications"].Any(x => (string)x["UID_Notification"] == n && (string)x["UID_User"] == "u-anna")));
                phone.WaitFor(() => !Listed(phone, list).Any(), "an empty list");
            }
        }
    }
}
