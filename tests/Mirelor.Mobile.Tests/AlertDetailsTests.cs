/*
 * Drives the alert details page on the simulated phone against a backend whose JSON the tests edit
 * in place. Each test signs in through SignInTests.SignedIn inside a using block, opens an alert
 * from a row of the Issues tab or the notifications list, and reads the page through Shown as
 * "label: text" strings. The tests then check the effects on screen, in the backend's data and in
 * the app's SQLite database at phone.DatabasePath, both online and with the network cut. UI reads
 * and clicks go through phone.OnMain, and each expected state is awaited with phone.WaitFor and a
 * short description of what is awaited.
 */
using System.Collections.Generic;
using System.Linq;
using IO.Swagger;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Views.Screens;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using T = Mirelor.Mobile.Translations.Translations;

namespace Mirelor.Mobile.Tests
{
    public class AlertDetailsTests
    {
        /// <summary>Signs in as Anna and opens the alert from the Issues tab (page 0, 1 or 2).</summary>
        internal static AlertDetailsView Open(Phone phone, string alertId, int page)
        {
            // The carousel's children are the Issues tab's pages, and page selects which one must
            // hold the alert's row.
            var carousel = IssuesTests.OpenIssues(phone, phone.WaitForPage<TabsView>());
            // Waits until that page's issuesList has an item with this id, so the tap below never
            // runs against a list that has not loaded the row yet.
            var list = phone.WaitFor(() => Phone.Find<ListView>(carousel.Children[page], l => l.StyleId == "issuesList" && (l.ItemsSource as IEnumerable<AlertData>)?.Any(a => a.UID_Alert == alertId) == true), alertId);
            phone.TapRow<AlertData>(list, a => a.UID_Alert == alertId);
            return phone.WaitForPage<AlertDetailsView>();
        }

        /// <summary>
        /// Finds the list by the type of its items; Shown treats a null ItemsSource as no rows.
        /// </summary>
        static ListView Rows(AlertDetailsView details) => Phone.Find<ListView>(details, l => l.ItemsSource is IEnumerable<AlertDetails>);

        /// <summary>What the details list shows: "title: text" for each row, "name: comment" for comments.</summary>
        internal static List<string> Shown(Phone phone, AlertDetailsView details) => phone.OnMain(() =>
            ((IEnumerable<AlertDetails>)Rows(details)?.ItemsSource ?? Enumerable.Empty<AlertDetails>())
                .Select(r => (r.Title ?? r.Fullname ?? r.CommentTitle) + ": " + r.Desc).ToList());

        /// <summary>
        /// Returns the backend's live token. The tests change fields on it before opening a page
        /// and then expect the page to show the changed values. First throws if no alert has the
        /// id.
        /// </summary>
        static JObject Alert(string id) => (JObject)Backend.Current.Data["alerts"].First(a => (string)a["UID_Alert"] == id);

        [Fact]
        public void ShowsTheAlertWithItsCommentsAndGoesBack()
        {
            // The backend's UTC times as the page shows them, in the device's zone: one whose
            // daylight saving shift is half an hour, and an update at a UTC time that reads as a
            // local time the zone skipped.
            string Local(string field) => System.TimeZoneInfo.ConvertTimeFromUtc(System.DateTime.ParseExact((string)Alert("a-1003")[field], "yyyy-MM-ddTHH:mm:ss", null), System.TimeZoneInfo.Local).ToString("dd/MM/yyyy HH:mm:ss");
            // Keeps the previous TZ, which may be null, so that finally can restore it.
            var zone = System.Environment.GetEnvironmentVariable("TZ");
            // On Unix, .NET reads the TZ variable for TimeZoneInfo.Local. Lord Howe moves only 30
            // minutes for daylight saving, from UTC+10:30 to UTC+11.
            System.Environment.SetEnvironmentVariable("TZ", "Australia/Lord_Howe");
            // Drops the cached Local zone so the new TZ takes effect; finally does the same after
            // restoring it.
            System.TimeZoneInfo.ClearCachedData();
            try
            {
                using (var phone = SignInTests.SignedIn())
                {
                    // Lord Howe's clocks jump from 02:00 to 02:30 local time on Sunday 2025-10-05,
                    // so 02:15 read as a local time does not exist. Read as UTC, as Local does, it
                    // becomes 13:15 at UTC+11, and the page must show that value.
                    Alert("a-1003")["Updated_Date"] = "2025-10-05T02:15:00";
                    var details = Open(phone, "a-1003", 1);
                    // The rows in order are customer, priority, assignee, description, created,
                    // updated, a comment header with empty text, and then one row per comment.
                    // SequenceEqual fails on any extra, missing or reordered row, so the wait
                    // passes only once the whole list matches.
                    phone.WaitFor(() => Shown(phone, details).SequenceEqual(new[]
                    {
                        T.Label_Customer + ": Acme Logistics", T.PriorityLbl + ": Medium", T.AssigneLblTxt + ": Anna Jansen",
                        T.DescriptionLbl + ": Nightly backup did not finish",
                        T.CreatedLbl + ": " + Local("Created_Date"), T.UpdatedLbl + ": " + Local("Updated_Date"),
                        T.CommentLbl + ": ", "Anna Jansen: Looking into the backup log now.", "Bram de Vries: The tape drive was offline last night."
                    }), "the alert's details");
                    // Finds the header through its GroupRed icon and takes the icon's parent, so
                    // the Label found next sits beside that icon. The cast with as skips images
                    // that have no file source.
                    var header = phone.OnMain(() => Phone.Find<Image>(details, i => (i.Source as FileImageSource)?.File == "GroupRed").Parent);
                    Assert.Equal("erp production", phone.OnMain(() => Phone.Find<Label>(header).Text));

                    // Clicks the ImageButton found without a filter, after which the tabs page
                    // must come back.
                    phone.OnMain(() => Phone.Find<ImageButton>(details).SendClicked());
                    var tabs = phone.WaitForPage<TabsView>();

                    // The same row opens the alert again.
                    var list = phone.OnMain(() => Phone.Find<ListView>(Phone.Find<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(tabs).Children[1], l => l.StyleId == "issuesList"));
                    // Opening the same row again checks that leaving the details page left the
                    // list usable.
                    phone.TapRow<AlertData>(list, a => a.UID_Alert == "a-1003");
                    phone.WaitForPage<AlertDetailsView>();
                }
            }
            finally
            {
                // Passing null removes the variable, so a TZ that was unset before stays unset for
                // later tests.
                System.Environment.SetEnvironmentVariable("TZ", zone);
                System.TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void OfflineShowsTheCacheOrLeavesWhenNothingIsCached()
        {
            using (var phone = SignInTests.SignedIn())
            {
                // Carla, whom the app keeps no user of, commented last.
                ((JArray)Backend.Current.Data["comments"]).Add(new JObject { ["UID_AlertComment"] = "m-3", ["UID_Alert"] = "a-1003", ["UID_User"] = "u-carla",
                    ["Comment_Data"] = "Tape drive replaced.", ["isEdited"] = false, ["Created_Date"] = "2026-01-02T10:00:00", ["Updated_Date"] = "2026-01-02T10:00:00" });
                // Waits until page 1 lists both alerts, so the app has loaded them before the
                // network is cut.
                var carousel = IssuesTests.OpenIssues(phone, phone.WaitForPage<TabsView>());
                IssuesTests.WaitListed(phone, carousel, 1, "a-1003", "a-1004");
                // The network stays off for the rest of the test, so everything below must come
                // from what the app kept.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                var details = Open(phone, "a-1004", 1);
                phone.WaitFor(() => Shown(phone, details).Contains(T.Label_Customer + ": Globex Retail"), "the cached alert");

                phone.OnMain(() => Phone.Find<ImageButton>(details).SendClicked());
                phone.WaitForPage<TabsView>();
                details = Open(phone, "a-1003", 1);
                // Skip(7) drops the six field rows and the comment header. Carla's comment shows
                // as ": Tape drive replaced." because Title, Fullname and CommentTitle are all
                // null for her, and null + ": " gives ": ".
                phone.WaitFor(() => Shown(phone, details).Skip(7).SequenceEqual(new[] { "Anna Jansen: Looking into the backup log now.",
                    "Bram de Vries: The tape drive was offline last night.", ": Tape drive replaced." }), "the cached comments");
                phone.OnMain(() => Phone.Find<ImageButton>(details).SendClicked());
                phone.WaitForPage<TabsView>();
                // No list ever showed a-9999, so nothing is cached for it. Offline, the page must
                // show the no-connection message, take its OK button, and go back to the tabs.
                phone.OnMain(() => Application.Current.MainPage.Navigation.PushAsync(new AlertDetailsView("a-9999")));
                phone.Answer(T.NoConnectionTxt, T.OKLbl);
                phone.WaitForPage<TabsView>();
            }
        }

        static AssignView OpenAssign(Phone phone, AlertDetailsView details)
        {
            // Waits for the details first, so the tap below hits a loaded page.
            phone.WaitFor(() => Shown(phone, details).Any(), "the details");
            // The users the app keeps from the issue list are what it shows first.
            using (var db = new SQLite.SQLiteConnection(phone.DatabasePath))
                phone.WaitFor(() => db.Table<UserList>().Any(u => u.UID_User == "u-anna"), "the cached users");
            // Taps the first Frame that has a gesture recognizer, which opens AssignView.
            phone.Tap(phone.OnMain(() => Phone.Find<Frame>(details, f => f.GestureRecognizers.Any())));
            var assign = phone.WaitForPage<AssignView>();
            // Two rows are expected here: Anna and the unassign row, which the tests choose by its
            // text.
            phone.WaitFor(() => assign.FindByName<ListView>("AssignUsersList").ItemsSource is IEnumerable<UserList> users && users.Count() == 2, "the users");
            return assign;
        }

        static void Choose(Phone phone, AssignView assign, string name)
        {
            var list = assign.FindByName<ListView>("AssignUsersList");
            // Fullname is trimmed before the comparison, so spaces around a name do not stop the
            // match.
            phone.TapRow<UserList>(list, u => u.Fullname.Trim() == name);
        }

        [Fact]
        public void AssignsToMyselfAndUnassignsMyAlert()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var details = Open(phone, "a-1001", 0);
                // The assign page is opened and closed with back, and the same details page must
                // then be current. The 300 ms pause gives a second, unwanted navigation time to
                // appear before Assert.Same runs.
                OpenAssign(phone, details);
                Android.App.Launcher.PressBack();
                phone.WaitForPage<AlertDetailsView>();
                System.Threading.Thread.Sleep(300);
                Assert.Same(details, phone.CurrentPage);

                // Picking herself assigns the alert, and the backend's Assigned_To must then hold
                // her id.
                Choose(phone, OpenAssign(phone, details), "Anna Jansen");
                phone.WaitForToast("The alert has been assigned.");
                Assert.Equal("u-anna", (string)Alert("a-1001")["Assigned_To"]);
                phone.WaitForPage<AlertDetailsView>();
                phone.WaitFor(() => Shown(phone, details).Contains(T.AssigneLblTxt + ": Anna Jansen"), "me as the assignee");

                // The unassign row must clear Assigned_To to null.
                Choose(phone, OpenAssign(phone, details), T.UnAssignedLblTxt);
                phone.WaitForToast("The alert has been unassigned.");
                Assert.Null((string)Alert("a-1001")["Assigned_To"]);
            }
        }

        [Fact]
        public void UnassigningSomeoneElsesAlertIsRefused()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var details = Open(phone, "a-1004", 1);
                phone.WaitFor(() => Shown(phone, details).Contains(T.AssigneLblTxt + ": Bram de Vries"), "Bram as the assignee");
                // Bram holds a-1004, so Anna's unassign must be refused with the no-access toast
                // and leave Assigned_To unchanged.
                Choose(phone, OpenAssign(phone, details), T.UnAssignedLblTxt);
                phone.WaitForToast(T.NoAccess);
                Assert.Equal("u-bram", (string)Alert("a-1004")["Assigned_To"]);
                // The instance's users are kept, Carla too, whom no alert is assigned to.
                using (var db = new SQLite.SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<UserList>().Any(u => u.UID_User == "u-carla"), "Carla kept");
            }
        }

        [Fact]
        public void AssignOnANotificationsAlertOpenedOfflineListsThatInstancesUsers()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var details = Open(phone, "a-1004", 1);
                phone.WaitFor(() => Shown(phone, details).Any(), "the details");
                // Waits until a-1001 is in the SQLite cache, because the notification's alert is
                // opened below with the network off.
                using (var db = new SQLite.SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<AlertData>().Any(a => a.UID_Alert == "a-1001"), "the cached alerts");
                phone.OnMain(() => Phone.Find<ImageButton>(details).SendClicked());
                var notifications = NotificationTests.OpenNotifications(phone, phone.WaitForPage<TabsView>());
                phone.WaitFor(() => NotificationTests.Listed(phone, notifications).Contains("n-2"), "the notification");

                // Offline, the notification's alert (of the ERP instance) opens from the cache.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                // Tapping notification n-2 opens its alert's details page.
                phone.TapRow<NotificationList>(notifications, n => n.UID_Notification == "n-2");
                details = phone.WaitForPage<AlertDetailsView>();
                phone.WaitFor(() => Shown(phone, details).Contains(T.DescriptionLbl + ": Free disk space under 10%"), "the cached alert");

                // Back online, with Anna no user of the ERP instance: she is not offered.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
                ((JArray)Backend.Current.Data["instanceUsers"]["i-acme-erp"]).First(u => (string)u == "u-anna").Remove();
                phone.Tap(phone.OnMain(() => Phone.Find<Frame>(details, f => f.GestureRecognizers.Any())));
                var assign = phone.WaitForPage<AssignView>();
                // A count of 1 leaves only the unassign row, which shows that Anna is not offered
                // once she has been removed from the instance's users just above.
                phone.WaitFor(() => assign.FindByName<ListView>("AssignUsersList").ItemsSource is IEnumerable<UserList> users && users.Count() == 1, "only the unassign row");
            }
        }

        static void Send(Phone phone, AlertDetailsView details, string text) => phone.OnMain(() =>
        {
            // Fills the editor and clicks the button that has a Command and the GraySend image;
            // both run in one main-thread call.
            Phone.Find<Editor>(details).Text = text;
            Phone.Find<ImageButton>(details, b => b.Command != null && ((FileImageSource)b.Source).File == "GraySend").SendClicked();
        });

        /// <summary>
        /// Filters the backend's live comments on each call, so every call sees the latest state.
        /// </summary>
        static IEnumerable<JToken> Comments(string alertId) => Backend.Current.Data["comments"].Where(c => (string)c["UID_Alert"] == alertId);

        [Fact]
        public void CommentsNeedTextAndShowOnceSent()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var details = Open(phone, "a-1001", 0);
                phone.WaitFor(() => Shown(phone, details).Any(), "the details");
                // Text of only spaces counts as empty: the page must show the comment-required
                // message, answered with OK.
                Send(phone, details, "  ");
                phone.Answer(T.CommentVal, T.OKLbl);

                Send(phone, details, "Cleaning up old logs.");
                phone.WaitFor(() => Shown(phone, details).Contains("Anna Jansen: Cleaning up old logs."), "the new comment");
                // Single also shows that the blank attempt left no comment in the backend.
                Assert.Equal("Cleaning up old logs.", (string)Comments("a-1001").Single()["Comment_Data"]);
            }
        }

        [Fact]
        public void EditsAndDeletesMyComment()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var details = Open(phone, "a-1003", 1);
                var rows = phone.WaitFor(() => Rows(details), "the rows");
                // A second comment is sent first so that one is left after m-1 is deleted, for the
                // dismissed-sheet check at the end.
                Send(phone, details, "Second note.");
                phone.WaitFor(() => Shown(phone, details).Contains("Anna Jansen: Second note."), "the second comment");
                // Mine looks up m-1 anew on each call instead of keeping the first row object it
                // found.
                AlertDetails Mine() => phone.WaitFor(() => ((IEnumerable<AlertDetails>)rows.ItemsSource).FirstOrDefault(r => r.CommentId == "m-1"), "my comment");

                // Tapping her own comment opens an action sheet with edit and delete choices.
                phone.TapRow<AlertDetails>(rows, r => r.CommentId == "m-1");
                var sheet = phone.WaitForDialog();
                phone.OnMain(() => sheet.Tap(T.EditTxt));
                // Edit must put the old text into the editor, and the send that follows updates
                // m-1.
                phone.WaitFor(() => Phone.Find<Editor>(details).Text == "Looking into the backup log now.", "the comment to edit");
                Send(phone, details, "Backup log checked.");
                phone.WaitForToast(T.editMsg);
                phone.WaitFor(() => Mine().Desc == "Backup log checked.", "the edited comment");
                // The backend must mark the edited comment with isEdited.
                Assert.True((bool)Comments("a-1003").First(c => (string)c["UID_AlertComment"] == "m-1")["isEdited"]);

                phone.TapRow<AlertDetails>(rows, r => r.CommentId == "m-1");
                sheet = phone.WaitForDialog();
                phone.OnMain(() => sheet.Tap(T.DeleteLbl));
                phone.WaitForToast(T.DelMsg);
                Assert.DoesNotContain(Comments("a-1003"), c => (string)c["UID_AlertComment"] == "m-1");

                // A sheet dismissed without a choice does nothing.
                phone.TapRow<AlertDetails>(rows, r => r.Desc == "Second note.");
                sheet = phone.WaitForDialog();
                // Tap(null) dismisses the sheet without a choice. The 300 ms pause gives any
                // wrongly started delete time to reach the backend before the check.
                phone.OnMain(() => sheet.Tap(null));
                System.Threading.Thread.Sleep(300);
                Assert.Contains(Comments("a-1003"), c => (string)c["Comment_Data"] == "Second note.");
            }
        }
    }
}
