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
        internal static ListView List(Phone phone, TabsView tabs) =>
            phone.WaitFor(() => Phone.Find<ListView>(tabs, l => l.StyleId == "CustomerPerspectiveListView" || l.ItemsSource is IEnumerable<CustomerPerspectiveGroup>), "the customers list");

        internal static List<string> Shown(Phone phone, ListView list) => phone.OnMain(() =>
            ((IEnumerable<CustomerPerspectiveGroup>)list.ItemsSource ?? Enumerable.Empty<CustomerPerspectiveGroup>())
                .SelectMany(g => g.Select(i => g.Title + ": " + i.Name)).ToList());

        internal static CustomerPerspective Item(Phone phone, ListView list, string name) =>
            phone.WaitFor(() => ((IEnumerable<CustomerPerspectiveGroup>)list.ItemsSource)?.SelectMany(g => g).FirstOrDefault(i => i.Name == name), name);

        [Fact]
        public void ListsSavedViewsAndCustomersThenTheCacheOffline()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = List(phone, phone.WaitForPage<TabsView>());
                var expected = new[] { T.Label_Perspective + ": ERP watch", T.Label_Customers + ": Acme Logistics", T.Label_Customers + ": Globex Retail" };
                phone.WaitFor(() => Shown(phone, list).SequenceEqual(expected), "the saved views and customers");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                {
                    phone.WaitFor(() => db.Table<CustomerDataResponse>().Count() == 2 && db.Table<Perspective>().Count() == 1, "the cache");
                }

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                Assert.Equal("TabsView", phone.Launch());
                list = List(phone, phone.WaitForPage<TabsView>());
                phone.WaitFor(() => Shown(phone, list).SequenceEqual(expected), "the cached list");
            }
        }

        [Fact]
        public void PullToRefreshReloadsFromTheBackend()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var list = List(phone, phone.WaitForPage<TabsView>());
                Item(phone, list, "Globex Retail");
                ((JArray)Backend.Current.Data["customers"]).Add(new JObject
                {
                    ["UID_Customer"] = "c-initech", ["Name_Customer"] = "Initech", ["Email_Customer"] = "it@initech.test",
                    ["Instances"] = new JArray()
                });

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
                seed["customers"] = new JArray();
                seed["perspectives"] = new JArray();
                Backend.Load(seed.ToString());
                phone.Launch();
                SignInTests.SignIn(phone, "anna@mirelor.test", "Anna#2024");
                var tabs = phone.WaitForPage<TabsView>();
                var noData = phone.WaitFor(() => Phone.Find<Label>(tabs, l => l.Text == T.NoDataLbl && l.IsVisible), "the no-data label");
            }
        }

        [Fact]
        public void TappingACustomerOpensItsIssues()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var list = List(phone, tabs);
                phone.TapRow(list, Item(phone, list, "Globex Retail"));

                var issues = phone.WaitFor(() => phone.CurrentPage is TabsView pushed && pushed != tabs ? pushed : null, "the customer's issues");
                phone.WaitFor(() => Phone.Find<Label>(issues, l => l.Text == "Globex Retail " + T.Label_Issues), "the title");
                var alerts = phone.WaitFor(() => Phone.Find<ListView>(issues, l => l.ItemsSource is IEnumerable<AlertData> a && a.Any()), "the issues");
                Assert.All(phone.OnMain(() => ((IEnumerable<AlertData>)alerts.ItemsSource).ToList()), a => Assert.Equal("c-globex", a.Instance.UID_Customer));
            }
        }
    }
}
