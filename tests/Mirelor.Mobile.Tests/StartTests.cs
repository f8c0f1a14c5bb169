/*
 * Checks the first page after launch: login without a stored token, tabs once a token and user id
 * are saved.
 */
using Xamarin.Forms;
using Xunit;

namespace Mirelor.Mobile.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnLoginWithoutTokenAndOnTabsWithAStoredOne()
        {
            using (var phone = new Phone())
            {
                Assert.Equal("LoginMailView", phone.Launch());
                phone.OnMain(() =>
                {
                    Application.Current.Properties["accessToken"] = "stored-token";
                    Application.Current.Properties["userId"] = "u-anna";
                    // Waiting on the save makes the properties persist before the second launch.
                    return Application.Current.SavePropertiesAsync();
                }).Wait();

                Assert.Equal("TabsView", phone.Launch());
                phone.AssertNoCrash();
            }
        }
    }
}
