/*
 * Tests the issues tab, a carousel of three pages that splits the alerts by state: pages 0, 1 and
 * 2 hold a-1001/a-1002, a-1003/a-1004 and a-1005 in the seed. OpenIssues taps the tab and returns
 * the carousel. Listed reads a page's alert ids in sorted order, and WaitListed waits until they
 * equal the given ids. The tests change alert states or the seed in the backend, refresh or
 * relaunch offline, and check the pages, the solved-age filters and the empty-state text.
 */
using System.Collections.Generic;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using IO.Swagger;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Views.Screens;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using T = Mirelor.Mobile.Translations.Translations;

namespace Mirelor.Mobile.Tests
{
    public class IssuesTests
    {
        internal static CarouselViewControl OpenIssues(Phone phone, TabsView tabs)
        {
            // The tap goes to the image's parent view, the tappable container. The carousel counts
            // as ready once it has exactly three page children.
            phone.Tap(tabs.FindByName<Image>("Issues_Image").Parent as View);
            return phone.WaitFor(() => Phone.Find<CarouselViewControl>(tabs, c => c.Children.Count == 3), "the issue pages");
        }

        /// <summary>The alert ids the carousel page lists, or null while it shows no list.</summary>
        internal static string[] Listed(Phone phone, CarouselViewControl carousel, int page) => phone.OnMain(() =>
        {
            var list = Phone.Find<ListView>(carousel.Children[page], l => l.StyleId == "issuesList");
            // Sorting makes the result independent of list order. Null while the list is hidden or
            // has no source, so "no list yet" differs from an empty list.
            return list.IsVisible && list.ItemsSource != null ? ((IEnumerable<AlertData>)list.ItemsSource).Select(a => a.UID_Alert).OrderBy(a => a).ToArray() : null;
        });

        /// <summary>
        /// A null from Listed makes the condition null rather than false. The ids must be given in
        /// sorted order, because Listed sorts before SequenceEqual compares, for example "a-1001",
        /// "a-1002".
        /// </summary>
        internal static void WaitListed(Phone phone, CarouselViewControl carousel, int page, params string[] ids) =>
            phone.WaitFor(() => Listed(phone, carousel, page)?.SequenceEqual(ids), $"page {page} to list {string.Join(", ", ids)}");

        [Fact]
        public void IssuesTabSplitsTheAlertsByStateAndSwipes()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var carousel = OpenIssues(phone, tabs);

                WaitListed(phone, carousel, 0, "a-1001", "a-1002");
                WaitListed(phone, carousel, 1, "a-1003", "a-1004");
                WaitListed(phone, carousel, 2, "a-1005");
                // Takes the first realised cell of page 1's list to read the labels it renders.
                var row = phone.OnMain(() => (ViewCell)((IEnumerable<Cell>)((ITemplatedItemsView<Cell>)Phone.Find<ListView>(carousel.Children[1], l => l.StyleId == "issuesList")).TemplatedItems).First());
                var texts = phone.OnMain(() => Phone.FindAll<Label>(row.View).Select(l => l.Text).ToList());
                Assert.Contains("Backup failed", texts);
                Assert.Contains("Acme Logistics", texts);
                Assert.Contains("erp production", texts);

                // Moving the carousel to page 2 must update the heading label to SolvedLbl and
                // switch the third dot image to SelectedDot.
                phone.OnMain(() => carousel.Position = 2);
                Assert.Equal(T.SolvedLbl, phone.OnMain(() => Phone.Find<Label>(tabs, l => l.StyleId == "TaskLbl").Text));
                Assert.Equal("SelectedDot", phone.OnMain(() => ((FileImageSource)((Image)Phone.Find<StackLayout>(tabs, s => s.StyleId == "dotsLayout").Children[2]).Source).File));
            }
        }

        [Fact]
        public void SolvedAgeFilterKeepsTheAlertsInItsRange()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var carousel = OpenIssues(phone, phone.WaitForPage<TabsView>());
                WaitListed(phone, carousel, 2, "a-1005");
                // Each pair is a filter label and the ids page 2 must list after tapping it. days2
                // gives a-1005 and a-1006, days1 adds a-1007, All adds a-1008, and days3 narrows
                // back to a-1005. That last step shows each tap replaces the previous filter
                // rather than adding to it.
                var filters = new[] { (T.days2Txt, new[] { "a-1005", "a-1006" }), (T.days1Txt, new[] { "a-1005", "a-1006", "a-1007" }),
                    (T.AllTxt, new[] { "a-1005", "a-1006", "a-1007", "a-1008" }), (T.days3Txt, new[] { "a-1005" }) };
                foreach (var (filter, ids) in filters)
                {
                    phone.Tap(phone.OnMain(() => Phone.Find<Label>(carousel.Children[2], l => l.Text == filter)));
                    WaitListed(phone, carousel, 2, ids);
                }
            }
        }

        [Fact]
        public void PullToRefreshReloadsAndOfflineShowsTheCache()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var carousel = OpenIssues(phone, phone.WaitForPage<TabsView>());
                // The initial split must be showing before the backend alert is changed, so the
                // move is caused by the refresh.
                WaitListed(phone, carousel, 0, "a-1001", "a-1002");
                var alert = (JObject)Backend.Current.Data["alerts"].First(a => (string)a["UID_Alert"] == "a-1001");
                // Status 1 is the state of the seed's page-1 alerts, so a-1001 should move from
                // page 0 to page 1 after the refresh.
                alert["Status"] = 1;
                alert["Assigned_To"] = "u-bram";

                phone.OnMain(() => Phone.Find<ListView>(carousel.Children[0], l => l.StyleId == "issuesList").RefreshCommand.Execute(null));
                WaitListed(phone, carousel, 0, "a-1002");
                WaitListed(phone, carousel, 1, "a-1001", "a-1003", "a-1004");
                using (var db = new SQLite.SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<AlertData>().Count() == 8 && db.Table<AlertData>().Any(a => a.UID_Alert == "a-1001" && a.Status == 1), "the refreshed cache");

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                phone.Launch();
                carousel = OpenIssues(phone, phone.WaitForPage<TabsView>());
                // Offline, page 1 must still show the moved alert, so the cache rather than the
                // old seed feeds the relaunch.
                WaitListed(phone, carousel, 1, "a-1001", "a-1003", "a-1004");
            }
        }

        [Fact]
        public void StatesWithoutAlertsSayNoIssues()
        {
            using (var phone = new Phone())
            {
                var seed = JObject.Parse(System.IO.File.ReadAllText("seed.json"));
                // Keeping only the Status 1 alerts leaves pages 0 and 2 with nothing to list.
                seed["alerts"] = new JArray(seed["alerts"].Where(a => (int)a["Status"] == 1));
                Backend.Load(seed.ToString());
                phone.Launch();
                SignInTests.SignIn(phone, "anna@mirelor.test", "Anna#2024");
                var carousel = OpenIssues(phone, phone.WaitForPage<TabsView>());

                WaitListed(phone, carousel, 1, "a-1003", "a-1004");
                foreach (var page in new[] { 0, 2 })
                    Assert.True(phone.OnMain(() => Phone.Find<StackLayout>(carousel.Children[page], s => s.StyleId == "TextStack").IsVisible
                        && Phone.Find<Label>(carousel.Children[page], l => l.Text == T.NoissuesLbl) != null));
            }
        }
    }
}
