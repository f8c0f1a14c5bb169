/*
 * Tests the customers and saved-views list on the tabs page and the perspective editor against a
 * backend whose data the tests change in place, plus the SQLite cache kept beside it. List, Shown
 * and Item locate the grouped list and read its rows, either as "group title: name" strings in
 * display order or as the single row with a given name. Each test signs in, works the UI on the
 * main thread through the phone, then checks the screen, the backend's stored JSON or the cache
 * tables. The editor tests open a new view with OpenNewPerspective, toggle instance boxes with
 * Tick and look up the stored result with Saved. The offline cases switch network access off
 * before relaunching, so the list must come from the cache.
 */
using System.Collections.Generic;
using System.Linq;
using IO.Swagger;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Views.Screens;
using Newtonsoft.Json.Linq;
using SQLite;
using Xamarin.Forms;
using Xunit;
using T = Mirelor.Mobile.Translations.Translations;

namespace Mirelor.Mobile.Tests
{
    public class CustomerPerspectiveTests
    {
        /// <summary>
        /// Matches by StyleId or, if that is absent, by an items source of grouped customer
        /// perspectives, so either way of marking the list is enough to find it.
        /// </summary>
        internal static ListView List(Phone phone, TabsView tabs) =>
            phone.WaitFor(() => Phone.Find<ListView>(tabs, l => l.StyleId == "CustomerPerspectiveListView" || l.ItemsSource is IEnumerable<CustomerPerspectiveGroup>), "the customers list");

        /// <summary>
        /// Flattens every group into "title: name" strings in display order, for example
        /// "Customers: Acme Logistics" when T.Label_Customers is "Customers". A null ItemsSource
        /// yields an empty list rather than throwing, so callers can assert emptiness before or
        /// without any data.
        /// </summary>
        internal static List<string> Shown(Phone phone, ListView list) => phone.OnMain(() =>
            ((IEnumerable<CustomerPerspectiveGroup>)list.ItemsSource ?? Enumerable.Empty<CustomerPerspectiveGroup>())
                .SelectMany(g => g.Select(i => g.Title + ": " + i.Name)).ToList());

        /// <summary>
        /// The null-conditional returns null while the list has no source yet, which the wait
        /// treats as not there. The row name doubles as the wait's description.
        /// </summary>
        internal static CustomerPerspective Item(Phone phone, ListView list, string name) =>
            phone.WaitFor(() => ((IEnumerable<CustomerPerspectiveGroup>)list.ItemsSource)?.SelectMany(g => g).FirstOrDefault(i => i.Name == name), name);

        [Fact]
        public void ListsSavedViewsAndCustomersThenTheCacheOffline()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = List(phone, phone.WaitForPage<TabsView>());
                // Saved views are grouped ahead of customers. SequenceEqual makes both the order
                // and the absence of extra rows part of the check.
                var expected = new[] { T.Label_Perspective + ": ERP watch", T.Label_Customers + ": Acme Logistics", T.Label_Customers + ": Globex Retail" };
                phone.WaitFor(() => Shown(phone, list).SequenceEqual(expected), "the saved views and customers");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                {
                    // Two customers and one perspective cache exactly the three rows expected
                    // above. The cache must be filled before going offline, or the relaunch would
                    // have nothing to show.
                    phone.WaitFor(() => db.Table<CustomerDataResponse>().Count() == 2 && db.Table<Perspective>().Count() == 1, "the cache");
                }

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                // Launch must land straight on TabsView with the network off, so the signed-in
                // state survives the restart.
                Assert.Equal("TabsView", phone.Launch());
                // The list is looked up again because the relaunch builds a new tabs page.
                list = List(phone, phone.WaitForPage<TabsView>());
                phone.WaitFor(() => Shown(phone, list).SequenceEqual(expected), "the cached list");
            }
        }

        [Fact]
        public void CachedListIsRefreshedFromTheBackendOnTheNextStart()
        {
            using (var phone = SignInTests.SignedIn())
            {
                // Waiting for the old name first makes sure the first load is done before the
                // backend changes. Otherwise the new name could arrive on that first load.
                Item(phone, List(phone, phone.WaitForPage<TabsView>()), "Globex Retail");
                // The rename is made in the backend data the app reads, so the next start has to
                // fetch it.
                Backend.Current.Data["customers"].Single(c => (string)c["UID_Customer"] == "c-globex")["Name_Customer"] = "Globex Stores";

                phone.Launch();
                Item(phone, List(phone, phone.WaitForPage<TabsView>()), "Globex Stores");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<CustomerDataResponse>().Any(c => c.Name_Customer == "Globex Stores"), "the refreshed cache");
            }
        }

        [Fact]
        public void PullToRefreshReloadsFromTheBackend()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = List(phone, phone.WaitForPage<TabsView>());
                // Waiting for an existing row first means Initech, added to the backend
                // afterwards, can only appear through the refresh.
                Item(phone, list, "Globex Retail");
                ((JArray)Backend.Current.Data["customers"]).Add(new JObject
                {
                    ["UID_Customer"] = "c-initech", ["Name_Customer"] = "Initech", ["Email_Customer"] = "it@initech.test",
                    ["Instances"] = new JArray()
                });

                // Executing RefreshCommand on the main thread stands in for the pull gesture.
                phone.OnMain(() => list.RefreshCommand.Execute(null));
                Item(phone, list, "Initech");
            }
        }

        [Fact]
        public void ShowsNoDataWhenThereIsNothing()
        {
            using (var phone = new Phone())
            {
                var seed = JObject.Parse(System.IO.File.ReadAllText("seed.json"));
                // The seed's customers and perspectives are emptied before Backend.Load and
                // Launch, so the first fetch after sign-in finds nothing.
                seed["customers"] = new JArray();
                seed["perspectives"] = new JArray();
                Backend.Load(seed.ToString());
                phone.Launch();
                SignInTests.SignIn(phone, "anna@mirelor.test", "Anna#2024");
                var tabs = phone.WaitForPage<TabsView>();
                // Only a visible no-data label counts; the label can exist while hidden.
                var noData = phone.WaitFor(() => Phone.Find<Label>(tabs, l => l.Text == T.NoDataLbl && l.IsVisible), "the no-data label");
            }
        }

        [Fact]
        public void OfflineWithNothingCachedShowsNoData()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                Item(phone, List(phone, tabs), "ERP watch");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<CustomerDataResponse>().Count() == 2 && db.Table<Perspective>().Count() == 1, "the cache");
                // Clearing is done through the user options menu. The toast confirms it before the
                // tables are checked.
                SignInTests.ChooseUserOption(phone, tabs, T.CacheTxt);
                phone.WaitForToast(T.ClearCacheTxt);
                using (var db = new SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<CustomerDataResponse>().Count() == 0 && db.Table<Perspective>().Count() == 0, "empty tables");

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                Assert.Equal("TabsView", phone.Launch());
                tabs = phone.WaitForPage<TabsView>();
                // With an empty cache and no network, the label joins NoDataLbl and NoInternetLbl
                // with one space.
                phone.WaitFor(() => Phone.Find<Label>(tabs, l => l.Text == T.NoDataLbl + " " + T.NoInternetLbl && l.IsVisible), "the no-data label");
                Assert.Empty(Shown(phone, List(phone, tabs)));
            }
        }

        [Fact]
        public void TappingACustomerOpensItsIssues()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var list = List(phone, tabs);
                phone.TapRow<CustomerPerspective>(list, i => i.Name == "Globex Retail");

                // The customer's issues open on a second TabsView pushed on top. Comparing with
                // the original page keeps the first page from matching.
                var issues = phone.WaitFor(() => phone.CurrentPage is TabsView pushed && pushed != tabs ? pushed : null, "the customer's issues");
                phone.WaitFor(() => Phone.Find<Label>(issues, l => l.Text == "Globex Retail " + T.Label_Issues), "the title");
                var alerts = phone.WaitFor(() => Phone.Find<ListView>(issues, l => l.ItemsSource is IEnumerable<AlertData> a && a.Any()), "the issues");
                // Every alert listed must belong to the tapped customer's id, not just some of
                // them.
                Assert.All(phone.OnMain(() => ((IEnumerable<AlertData>)alerts.ItemsSource).ToList()), a => Assert.Equal("c-globex", a.Instance.UID_Customer));
            }
        }
    
        /// <summary>
        /// Waits for a customer row so the list has loaded, then taps the plus icon. Returns once
        /// the editor's grouped instance list has a source.
        /// </summary>
        static PerspectiveView OpenNewPerspective(Phone phone, TabsView tabs)
        {
            Item(phone, List(phone, tabs), "Acme Logistics");
            phone.Tap(tabs.FindByName<Image>("PlusIcon"));
            var page = phone.WaitForPage<PerspectiveView>();
            phone.WaitFor(() => page.FindByName<ListView>("GroupedView").ItemsSource, "the instances");
            return page;
        }

        /// <summary>The instance check boxes the page's list shows.</summary>
        static IEnumerable<Plugin.InputKit.Shared.Controls.CheckBox> Boxes(Phone phone, PerspectiveView page) =>
            phone.Cells(page.FindByName<ListView>("GroupedView")).Select(c => Phone.Find<Plugin.InputKit.Shared.Controls.CheckBox>(((ViewCell)c).View));

        /// <summary>
        /// Box text is lowercased before the comparison, so callers pass lowercase names: a box
        /// labelled "Web shop" matches "web shop". Toggle flips the box, so calling Tick twice on
        /// one instance unticks it again.
        /// </summary>
        static void Tick(Phone phone, PerspectiveView page, string instanceName)
        {
            var box = phone.WaitFor(() => Boxes(phone, page).FirstOrDefault(b => b?.Text?.ToLower() == instanceName), instanceName);
            phone.OnMain(box.Toggle);
        }

        /// <summary>
        /// Looks in the backend's stored perspectives, not in the app. Returns null when no view
        /// has that name.
        /// </summary>
        static JObject Saved(string name) =>
            Backend.Current.Data["perspectives"].Cast<JObject>().FirstOrDefault(p => (string)p["Name_Perspective"] == name);

        [Fact]
        public void CreatesASavedView()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var page = OpenNewPerspective(phone, tabs);
                phone.OnMain(() => page.FindByName<Entry>("perspectiveName").Text = "Web and POS");
                Tick(phone, page, "web shop");
                Tick(phone, page, "pos backend");
                phone.OnMain(() => page.FindByName<Button>("SaveBtn").SendClicked());

                phone.WaitForToast("Web and POS " + T.PersSuccessMsg);
                // Assert.Same checks that saving returns to the original tabs page rather than
                // building a new one.
                Assert.Same(tabs, phone.WaitForPage<TabsView>());
                // The ids are sorted before comparing, so the order in which the filters were
                // stored does not matter.
                Assert.Equal(new[] { "i-acme-web", "i-globex-pos" }, Saved("Web and POS")["PerspectiveFilters"].Select(f => (string)f["UID_Instance"]).OrderBy(i => i));
                Item(phone, List(phone, tabs), "Web and POS");
            }
        }

        [Fact]
        public void SavingAViewNeedsANameAndATickedInstance()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var page = OpenNewPerspective(phone, phone.WaitForPage<TabsView>());
                // With no name entered, the name prompt is the first refusal.
                phone.OnMain(() => page.FindByName<Button>("SaveBtn").SendClicked());
                phone.Answer(T.PerspectiveNameMsg, T.OKLbl);

                phone.OnMain(() => page.FindByName<Entry>("perspectiveName").Text = "Nothing");
                phone.OnMain(() => page.FindByName<Button>("SaveBtn").SendClicked());
                // A name with no instance ever ticked gives the NoInstanceVal message.
                phone.Answer(T.NoInstanceVal, T.OKLbl);

                Tick(phone, page, "web shop");
                // Ticking and unticking the same box leaves nothing ticked. That case shows
                // SelectInstanceLbl instead of NoInstanceVal.
                Tick(phone, page, "web shop");
                phone.OnMain(() => page.FindByName<Button>("SaveBtn").SendClicked());
                phone.Answer(T.SelectInstanceLbl, T.OKLbl);
                Assert.Null(Saved("Nothing"));
            }
        }

        /// <summary>
        /// Nothing is pressed here: it finds the row's cell and returns the context action whose
        /// text matches, for the caller to Activate.
        /// </summary>
        static MenuItem LongPress(Phone phone, ListView list, string name, string action)
        {
            Item(phone, list, name);
            return phone.WaitFor(() => phone.Cells(list).FirstOrDefault(c => (c.BindingContext as CustomerPerspective)?.Name == name)?
                .ContextActions.FirstOrDefault(m => m.Text == action), action + " on " + name);
        }

        [Fact]
        public void EditsASavedView()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var edit = LongPress(phone, List(phone, tabs), "ERP watch", T.EditTxt);
                phone.OnMain(() => ((IMenuItemController)edit).Activate());
                var page = phone.WaitForPage<PerspectiveView>();
                Assert.Equal("ERP watch", phone.OnMain(() => page.FindByName<Entry>("perspectiveName").Text));
                // The saved view opens with its instance already ticked. The box text is matched
                // with its own casing here, unlike in Tick.
                phone.WaitFor(() => Boxes(phone, page).Any(b => b?.Text == "Erp production" && b.IsChecked), "the saved instance ticked");

                Tick(phone, page, "web shop");
                // This ticks web shop and unticks erp production, so the stored filters should end
                // up as just i-acme-web.
                Tick(phone, page, "erp production");

                // Deleted on the server meanwhile: the save is refused and the page stays, with
                // its ticks, for another try once the view is back.
                var stored = Saved("ERP watch");
                // The JObject is taken out of the backend's array and kept, so the same record is
                // added back later.
                stored.Remove();
                phone.OnMain(() => page.FindByName<Button>("SaveBtn").SendClicked());
                phone.WaitForToast("The perspective could not be saved.");
                ((JArray)Backend.Current.Data["perspectives"]).Add(stored);
                phone.OnMain(() => page.FindByName<Button>("SaveBtn").SendClicked());

                phone.WaitForToast("ERP watch " + T.perspectiveUpdateLbl);
                Assert.Equal(new[] { "i-acme-web" }, Saved("ERP watch")["PerspectiveFilters"].Select(f => (string)f["UID_Instance"]));

                // Offline, the view's issues come from the cache, without the dropped instance.
                tabs = phone.WaitForPage<TabsView>();
                using (var db = new SQLiteConnection(phone.DatabasePath))
                {
                    // The edited filter and its alerts are both cached while still online, which
                    // the offline check below depends on.
                    phone.WaitFor(() => db.Table<PerspectiveFilter>().Any(f => f.UID_Instance == "i-acme-web"), "the edited view cached");
                    // Opening the issues tab here fetches those alerts so they can be cached.
                    IssuesTests.WaitListed(phone, IssuesTests.OpenIssues(phone, tabs), 0, "a-1001", "a-1002");
                    phone.WaitFor(() => db.Table<AlertData>().Count(a => a.UID_Alert == "a-1001" || a.UID_Alert == "a-1002") == 2, "the cached alerts");
                }
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                phone.Launch();
                tabs = phone.WaitForPage<TabsView>();
                phone.TapRow<CustomerPerspective>(List(phone, tabs), i => i.Name == "ERP watch");
                var issues = phone.WaitFor(() => phone.CurrentPage is TabsView pushed && pushed != tabs ? pushed : null, "the view's issues");
                // The pushed page's carousel is found by its three children. Its first page should
                // now list only a-1002.
                IssuesTests.WaitListed(phone, phone.WaitFor(() => Phone.Find<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(issues, c => c.Children.Count == 3)), 0, "a-1002");
            }
        }

        [Fact]
        public void DeletesASavedView()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var list = List(phone, tabs);
                // The delete action is taken from the row's context actions, then activated on the
                // main thread.
                var delete = LongPress(phone, list, "ERP watch", T.DeleteLbl);
                phone.OnMain(() => ((IMenuItemController)delete).Activate());

                phone.WaitForToast("ERP watch " + T.PersDeleteMsg);
                Assert.Null(Saved("ERP watch"));
                // EndsWith catches the view under any group title.
                phone.WaitFor(() => !Shown(phone, list).Any(s => s.EndsWith("ERP watch")), "the view gone from the list");
            }
        }

        /// <summary>
        /// Covers three ways out of a new, unsaved view: the cancel button, the cross image and the
        /// back press. Each asks for confirmation and is answered yes.
        /// </summary>
        [Fact]
        public void CancelCrossAndBackLeaveWithoutSaving()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var page = OpenNewPerspective(phone, tabs);
                phone.OnMain(() => page.FindByName<Entry>("perspectiveName").Text = "Draft");
                phone.OnMain(() => page.FindByName<Button>("CancelBtn").SendClicked());
                // Cancel asks with CancelPerspective, while the cross uses DismissPerspective.
                phone.Answer(T.CancelPerspective, T.YesLbl);
                phone.WaitForPage<TabsView>();

                page = OpenNewPerspective(phone, tabs);
                phone.OnMain(() => page.FindByName<ImageButton>("CrossImageOrange").SendClicked());
                phone.Answer(T.DismissPerspective, T.YesLbl);
                phone.WaitForPage<TabsView>();

                page = OpenNewPerspective(phone, tabs);
                Android.App.Launcher.PressBack();
                // The back press shows the same question as the cancel button.
                phone.Answer(T.CancelPerspective, T.YesLbl);
                phone.WaitForPage<TabsView>();
                // After all three exits, the draft name must not be stored in the backend.
                Assert.Null(Saved("Draft"));
            }
        }
    }
}
