/*
 * Exercises the user tab's profile photo and cache options on a simulated phone signed in as
 * u-anna. Test images are written as JPEGs into the phone's storage folders, and PickPhoto opens
 * the edit sheet and chooses gallery, camera or remove. Results are checked against the fake
 * backend's data, the local SQLite tables and the pages shown. The cache test holds an SQLite
 * write lock to show that the success toast waits until the tables are really emptied.
 */
using System.IO;
using System.Linq;
using IO.Swagger;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Views.Screens;
using SkiaSharp;
using SQLite;
using Xamarin.Forms;
using Xunit;
using T = Mirelor.Mobile.Translations.Translations;

namespace Mirelor.Mobile.Tests
{
    public class UserTabTests
    {
        /// <summary>Puts a picture in the device's gallery (Pictures) or camera (DCIM) folder.</summary>
        static void Picture(Phone phone, string folder, int width, int height, bool noise = false)
        {
            // A fixed seed makes the noise image identical on every run.
            var random = new System.Random(7);
            using (var bitmap = new SKBitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, noise ? new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)) : new SKColor(200, (byte)(x % 256), 40));
                Directory.CreateDirectory(Path.Combine(phone.Storage, folder));
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 100))
                    File.WriteAllBytes(Path.Combine(phone.Storage, folder, "photo.jpg"), data.ToArray());
            }
        }

        static void PickPhoto(Phone phone, TabsView tabs, string source)
        {
            SignInTests.UserOptions(phone, tabs);
            phone.Tap(tabs.FindByName<Label>("EditTxt"));
            var sheet = phone.WaitForDialog();
            // The sheet is tapped on the main thread, by the label of the chosen source.
            phone.OnMain(() => sheet.Tap(source));
        }

        /// <summary>
        /// Reads the backend's Profile_Image for one user; Single throws unless exactly one user
        /// has that UID, and a null result means no picture is set.
        /// </summary>
        static string Picture(string user) => (string)Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == user)["Profile_Image"];

        [Fact]
        public void ProfilePhotoFromTheGalleryIsCroppedAndUploaded()
        {
            using (var phone = SignInTests.SignedIn())
            {
                // A 300 by 200 picture, so the square crop is expected at the shorter side, 200 by
                // 200.
                Picture(phone, "Pictures", 300, 200);
                var tabs = phone.WaitForPage<TabsView>();
                PickPhoto(phone, tabs, T.GalleryText);
                var crop = phone.WaitForPage<PhotoCroppingPage>();
                phone.OnMain(() => Phone.Find<Button>(crop).SendClicked());

                phone.WaitForPage<TabsView>();
                phone.WaitFor(() => Picture("u-anna"), "the picture on the backend");
                var uploaded = (string)Backend.Current.Data["pictures"][Picture("u-anna")];
                // The stored picture is text with a prefix before the first comma, and the part
                // after it is base64 image bytes; with no comma IndexOf gives -1, so the whole
                // string is decoded.
                using (var square = SKBitmap.Decode(System.Convert.FromBase64String(uploaded.Substring(uploaded.IndexOf(',') + 1))))
                    Assert.Equal((200, 200), (square.Width, square.Height));
                phone.WaitFor(() => Helpers.GlobalConstants.UserImageUrl == Picture("u-anna"), "the header's picture");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                    Assert.Equal(Picture("u-anna"), db.Table<User>().Single().Profile_Image);

                // Started again, the app shows the picture from the server, in its lists too.
                phone.Launch();
                tabs = phone.WaitForPage<TabsView>();
                // The wait ends once an Image with a URI source appears, and its address must
                // match the backend's picture.
                var shown = phone.WaitFor(() => Phone.Find<Image>(tabs, i => i.Source is UriImageSource)?.Source as UriImageSource, "the picture from the server");
                Assert.Equal(Picture("u-anna"), shown.Uri.ToString());
                using (var stream = shown.GetStreamAsync().Result)
                using (var square = SKBitmap.Decode(stream))
                    Assert.Equal((200, 200), (square.Width, square.Height));
                var list = NotificationTests.OpenNotifications(phone, tabs);
                // Checks that the other lists still load after the relaunch.
                phone.WaitFor(() => NotificationTests.Listed(phone, list).SequenceEqual(new[] { "n-1", "n-2" }), "the notifications");
            }
        }

        [Fact]
        public void CameraPictureOverTheLimitIsRefused()
        {
            using (var phone = SignInTests.SignedIn())
            {
                Picture(phone, "DCIM", 1400, 1400, noise: true);
                var tabs = phone.WaitForPage<TabsView>();
                PickPhoto(phone, tabs, T.CameraText);
                var crop = phone.WaitForPage<PhotoCroppingPage>();
                phone.OnMain(() => Phone.Find<Button>(crop).SendClicked());

                phone.Answer(T.picLimitLbl, T.OKLbl);
                // The refused picture leaves the backend with no profile image.
                Assert.Null(Picture("u-anna"));
            }
        }

        [Fact]
        public void RemovesThePhotoAndSaysWhenThereIsNone()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                PickPhoto(phone, tabs, T.RemoveLbl);
                // With no picture set yet, removal reports that it failed.
                phone.Answer(T.removePicFailedLbl, T.OKLbl);

                // Setting a picture directly on the backend lets the second removal succeed.
                Backend.Current.Data["users"].Single(u => (string)u["UID_User"] == "u-anna")["Profile_Image"] = "http://localhost/api/v1/files/profile/u-anna-1.jpg";
                PickPhoto(phone, tabs, T.RemoveLbl);
                phone.Answer(T.removePicLbl, T.OKLbl);
                Assert.Null(Picture("u-anna"));
            }
        }

        [Fact]
        public void ClearCacheEmptiesTheLocalTablesButTheUser()
        {
            using (var phone = SignInTests.SignedIn())
            {
                var tabs = phone.WaitForPage<TabsView>();
                var carousel = IssuesTests.OpenIssues(phone, tabs);
                IssuesTests.WaitListed(phone, carousel, 1, "a-1003", "a-1004");
                using (var db = new SQLiteConnection(phone.DatabasePath))
                    phone.WaitFor(() => db.Table<AlertData>().Count() > 0 && db.Table<CustomerDataResponse>().Count() > 0, "the cache");

                // With the storage busy for a moment, the app says the cache is cleared once it is.
                using (var db = new SQLiteConnection(phone.DatabasePath))
                {
                    phone.Settle();
                    // begin immediate takes SQLite's write lock on this connection, so the app's
                    // clearing cannot finish until the commit below.
                    db.Execute("begin immediate");
                    SignInTests.ChooseUserOption(phone, tabs, T.CacheTxt);
                    System.Threading.Thread.Sleep(400);
                    // After 400 ms the clear toast must not have been logged yet, since the lock
                    // still holds.
                    Assert.DoesNotContain(phone.OnMain(() => Android.Util.Log.Entries.ToList()), e => e.Tag == "Toast" && e.Message == T.ClearCacheTxt);
                    db.Execute("commit");
                    phone.WaitForToast(T.ClearCacheTxt);
                    Assert.True(db.Table<AlertData>().Count() == 0 && db.Table<CustomerDataResponse>().Count() == 0 && db.Table<Perspective>().Count() == 0, "empty tables");
                    // The signed-in user's row is kept.
                    Assert.Equal(1, db.Table<User>().Count());
                }

                ((Newtonsoft.Json.Linq.JObject)Backend.Current.Data["alerts"].First(a => (string)a["UID_Alert"] == "a-1004"))["Status"] = 2;
                carousel = IssuesTests.OpenIssues(phone, tabs);
                IssuesTests.WaitListed(phone, carousel, 1, "a-1003");
            }
        }
    }
}
