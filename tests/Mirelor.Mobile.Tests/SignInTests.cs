using System.IO;
using System.Linq;
using Mirelor.Mobile.Views;
using Mirelor.Mobile.Views.Screens;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace Mirelor.Mobile.Tests
{
    public class SignInTests
    {
        static void SignIn(Phone phone, string email, string password)
        {
            var login = phone.WaitForPage<LoginMailView>();
            phone.OnMain(() =>
            {
                login.FindByName<Entry>("Email").Text = email;
                login.FindByName<Entry>("Password").Text = password;
                login.FindByName<Button>("Loginbtn").SendClicked();
            });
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
    }
}
