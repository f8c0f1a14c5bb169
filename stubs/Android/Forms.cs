// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init does the platform's part (platform
// services with a main looper, system resources, Application.Properties kept in a file, the
// registrar), FormsAppCompatActivity shows the app, and the renderer and effect bases that the
// app's renderers derive from. Alerts and action sheets go to the device log and wait in
// Dialogs until answered. Nothing draws.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static bool initialized;

        public static AContext Context { get; private set; }
        public static bool IsInitialized => initialized;

        public static void Init(AContext activity, Bundle bundle)
        {
            Context = activity;
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs.Owner, "Xamarin.SendAlert", (page, args) => Dialogs.Show(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs.Owner, "Xamarin.ShowActionSheet", (page, args) => Dialogs.Show(new Dialog(args)));
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Keeps Application.Properties in a file in the personal folder.</summary>
        class PropertiesDeserializer : IDeserializer
        {
            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".xamarin", "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : null;
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }

        /// <summary>The app's own store (Xamarin.Forms keeps downloaded images there): a folder in
        /// the app's storage.</summary>
        class AppStore : IIsolatedStorageFile
        {
            static string FullPath(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".isolated-storage", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(FullPath(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
        }

        class AndroidTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                Task.Run(() => Xamarin.Essentials.Network.Get(uri), cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

            public void OpenUriAction(Uri uri) => Android.Util.Log.Info("ActivityManager", "open " + uri);

            public void QuitApplication() => Android.App.Launcher.EndApp();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }
        }
    }

    /// <summary>An alert or action sheet the app shows; the user answers it.</summary>
    public class Dialog
    {
        readonly AlertArguments alert;
        readonly ActionSheetArguments sheet;

        internal Dialog(AlertArguments alert)
        {
            this.alert = alert;
            Title = alert.Title;
            Message = alert.Message;
            Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
        }

        internal Dialog(ActionSheetArguments sheet)
        {
            this.sheet = sheet;
            Title = sheet.Title;
            Buttons = sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToList();
        }

        public string Title { get; }
        public string Message { get; }
        public IList<string> Buttons { get; }

        /// <summary>Taps the button with this text.</summary>
        public void Tap(string button)
        {
            Dialogs.Close(this);
            if (alert != null)
                alert.SetResult(alert.Accept != null && button == alert.Accept);
            else
                sheet.SetResult(button);
        }

        public override string ToString() => Title + " | " + Message + " [" + string.Join(", ", Buttons) + "]";
    }

    /// <summary>The dialogs now shown on the stand-in device, oldest first.</summary>
    public static class Dialogs
    {
        internal static readonly object Owner = new object();
        static readonly List<Dialog> shown = new List<Dialog>();

        public static IList<Dialog> Shown { get { lock (shown) return shown.ToList(); } }

        internal static void Show(Dialog dialog)
        {
            lock (shown) shown.Add(dialog);
            Android.Util.Log.Info("Alert", dialog.ToString());
        }

        internal static void Close(Dialog dialog) { lock (shown) shown.Remove(dialog); }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color(color.IsDefault ? 0 : (int)((uint)(color.A * 255) << 24 | (uint)(color.R * 255) << 16 | (uint)(color.G * 255) << 8 | (uint)(color.B * 255)));
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup
        where TView : VisualElement where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }
        public TView Element { get; private set; }
        public TNativeView Control { get; protected set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(AContext context) : base(context) { }
    }

    public class FormsAppCompatEditText : FormsEditText
    {
        public FormsAppCompatEditText(AContext context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(AContext context) : base(context) { }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Views.View>
    {
        public ListViewRenderer(AContext context) : base(context) { }
    }

    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        public SwitchRenderer(AContext context) : base(context) { }
    }

    public class PageRenderer : ViewRenderer<Page, global::Android.Views.View>
    {
        public PageRenderer(AContext context) : base(context) { }
    }

    public class ViewCellRenderer
    {
        protected virtual AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, AContext context)
        {
            item.PropertyChanged += OnCellPropertyChanged;
            return convertView ?? new AView(context);
        }

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args) { }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        /// <summary>Shows the app: its main page, and each page it is changed to, goes to the device log.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            // What the platform does for each element it renders: alerts and action sheets of a
            // page go out only once its platform is enabled.
            application.DescendantAdded += (s, e) => EnablePlatform(e.Element);
            ShowPage();
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowPage();
            };
        }

        Page shown;

        Page front;

        void Navigated(NavigationPage navigation, Page page)
        {
            if (global::Android.App.Launcher.Current != this || application.MainPage != navigation)
                return;
            front?.SendDisappearing();
            page?.SendDisappearing();
            front = navigation.CurrentPage;
            global::Android.Util.Log.Info("Page", front.GetType().Name);
            front.SendAppearing();
        }

        static readonly System.Reflection.PropertyInfo isPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
                isPlatformEnabled.SetValue(visual, true);
            if (element != null)
                foreach (var child in ((IElementController)element).LogicalChildren)
                    EnablePlatform(child);
        }

        void ShowPage()
        {
            // An activity the launcher has replaced shows nothing any more.
            if (global::Android.App.Launcher.Current != this)
                return;
            shown?.SendDisappearing();
            shown = application.MainPage;
            EnablePlatform(shown);
            if (shown is NavigationPage navigation)
            {
                // The platform's navigation: the page in front appears, the one it covers disappears.
                navigation.Pushed += (s, e) => Navigated(navigation, e.Page);
                navigation.Popped += (s, e) => Navigated(navigation, e.Page);
                navigation.PoppedToRoot += (s, e) => Navigated(navigation, null);
            }
            front = shown is NavigationPage nav ? nav.CurrentPage : shown;
            global::Android.Util.Log.Info("Page", front?.GetType().Name ?? "none");
            shown?.SendAppearing();
        }

        /// <summary>The page in front handles back first; when it does not, the app closes.</summary>
        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        protected override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }
    }
}
