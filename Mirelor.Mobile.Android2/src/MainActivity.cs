using Android.App;
using Android.Content;
using Android.OS;
using Mirelor.Mobile.Android2.CustomControls;
using Mirelor.Mobile.Android2.DependencyServices;
using Mirelor.Mobile.Android2.Helpers;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Mirelor.Mobile.Android2
{
    [Activity(Label = "Mirelor", Icon = "@drawable/icon", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The running activity, for the Firebase services that create the notification channel.
        /// </summary>
        public static MainActivity context;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            context = this;
            Forms.Init(this, savedInstanceState);

            // These services carry no [Dependency] attribute, so they are registered here.
            DependencyService.Register<IProgressLoader, ProgressLoader>();
            DependencyService.Register<IAndroidServices, AndroidServices>();
            DependencyService.Register<ISQLite, SqLiteAndriod>();
            App.ParentWindow = this;

            // A tap on a push notification starts the app with the message; the alert it names
            // is opened once the app is shown.
            GlobalConstants.IsFromMainActivity = Intent.GetBooleanExtra("isFromNotification", false);
            LoadApplication(new App());
            if (GlobalConstants.IsFromMainActivity)
                ((Xamarin.Forms.Application.Current.MainPage as NavigationPage)?.CurrentPage as BaseView)?.SetPushNotificationData(Intent.GetStringExtra("data"));
        }

        public void CreateNotificationChannel()
        {
            var channel = new NotificationChannel(FCMHelper.FirebaseNotificationService.CHANNEL_ID, "Mirelor", NotificationImportance.Default);
            ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(channel);
        }
    }
}
