// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init does the platform's part (platform
// services with a main looper, the screen, system resources, Application.Properties kept in a
// file, the app's store, the registrar), FormsAppCompatActivity shows the app: the page in front
// fills the screen, and its elements get their renderers and effects (Platform). The renderer
// and effect bases that the app's renderers derive from. Alerts and action sheets go to the
// device log and wait in Dialogs until answered. Nothing draws.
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

        public static void Init(AContext activity, Bundle bundle)
        {
            Context = activity;
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs.Owner, "Xamarin.SendAlert", (page, args) => Dialogs.Show(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs.Owner, "Xamarin.ShowActionSheet", (page, args) => Dialogs.Show(new Dialog(args)));
        }

        /// <summary>The device's screen, in pixels and in the units Xamarin.Forms lays out in.</summary>
        class AndroidDeviceInfo : DeviceInfo
        {
            readonly Android.Util.DisplayMetrics metrics;
            public AndroidDeviceInfo(Android.Util.DisplayMetrics metrics) { this.metrics = metrics; }
            public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            public override double ScalingFactor => metrics.Density;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary in this stub, so the named system styles the real provider
            /// supplies are missing.
            /// </summary>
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
            /// <summary>
            /// Always Light here, while the real service follows the device's night mode.
            /// </summary>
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

            /// <summary>
            /// Every name gives Color.Default here, unlike the real service, which maps Android's
            /// system colour names.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Every view measures 0 by 0 here. Views that rely on native measuring, such as
            /// labels, buttons and entries, get no size unless they are given one, while the real
            /// platform measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                Task.Run(() => Xamarin.Essentials.Network.Get(uri), cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

            /// <summary>
            /// The URI is only logged, while the real platform starts an activity to open it.
            /// </summary>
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

        /// <summary>A chooser that another app or service shows over the app; the answer is the
        /// button tapped.</summary>
        public static Task<string> Choose(string title, string cancel, IEnumerable<string> buttons)
        {
            var sheet = new ActionSheetArguments(title, cancel, null, buttons);
            Show(new Dialog(sheet));
            return sheet.Result.Task;
        }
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

    public interface IVisualElementRenderer : IDisposable
    {
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TView : VisualElement where TNativeView : AView
    {
        static readonly PropertyInfo effectContainer = typeof(PlatformEffect).GetProperty(nameof(PlatformEffect.Container));
        static readonly PropertyInfo effectControl = typeof(PlatformEffect).GetProperty(nameof(PlatformEffect.Control));

        protected ViewRenderer(AContext context) : base(context) { }
        public TView Element { get; private set; }
        public TNativeView Control { get; protected set; }
        public AView View => this;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            // After this call no property change reaches the renderer: this stub has no
            // OnElementPropertyChanged, which real renderers receive for each change.
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
            Element.SizeChanged += Layout;
            Layout(Element, EventArgs.Empty);
        }

        /// <summary>An effect of the element gets this renderer as its container and its control.</summary>
        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                effectContainer.SetValue(platformEffect, this);
                effectControl.SetValue(platformEffect, Control);
            }
        }

        /// <summary>The renderer is laid out where its element is, and its control fills it.</summary>
        void Layout(object sender, EventArgs e)
        {
            var density = Context.Resources.DisplayMetrics.Density;
            // Only the right edges are set, while the real renderer lays out all four sides of the
            // view from the element's bounds.
            Right = (int)((Element.X + Element.Width) * density);
            if (Control != null)
                Control.Right = (int)(Element.Width * density);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.SizeChanged -= Layout;
            base.Dispose(disposing);
        }

        /// <summary>A touch goes to the control, unless the renderer intercepts it.</summary>
        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e) =>
            Control != null && !OnInterceptTouchEvent(e) ? Control.DispatchTouchEvent(e) : base.DispatchTouchEvent(e);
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

        /// <summary>The native field; a password entry's text is masked.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = new FormsEditText(Context);
                // Only the password mask is mapped, and only once, when the control is made. Text,
                // placeholder, colours and later IsPassword changes are not mapped, unlike in the
                // real renderer.
                if (e.NewElement.IsPassword)
                    Control.TransformationMethod = global::Android.Text.Method.PasswordTransformationMethod.Instance;
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>
    /// No native list is created, so Control stays null and an effect gets a null Control, unlike
    /// the real renderer, which makes an Android ListView.
    /// </summary>
    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Views.View>
    {
        public ListViewRenderer(AContext context) : base(context) { }
    }

    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        /// <summary>
        /// Likewise no Android switch is created, so Control stays null here.
        /// </summary>
        public SwitchRenderer(AContext context) : base(context) { }
    }

    public class PageRenderer : ViewRenderer<Page, global::Android.Views.View>
    {
        public PageRenderer(AContext context) : base(context) { }
    }

    public class ViewCellRenderer
    {
        /// <summary>The row a list shows for the cell; the cell's property changes reach the renderer.</summary>
        public AView GetCell(Cell item, AView convertView, global::Android.Views.ViewGroup parent, AContext context)
        {
            var view = GetCellCore(item, convertView, parent, context);
            item.PropertyChanged += OnCellPropertyChanged;
            return view;
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, AContext context)
        {
            if (item is ViewCell cell && cell.View != null)
                Platform.Render(cell.View, context);
            return convertView ?? new AView(context);
        }

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args) { }
    }

    /// <summary>What the platform does for the elements it shows: each gets the renderer registered
    /// for its type (ExportRenderer), created with the activity as context, or the base renderer for
    /// its type when it carries effects; its effects are attached, and detached when it goes. A
    /// list's cells go through their cell renderer as the list shows them.</summary>
    public static class Platform
    {
        static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);
        static readonly Dictionary<Type, Type> baseRenderers = new Dictionary<Type, Type>
        {
            [typeof(Entry)] = typeof(EntryRenderer), [typeof(ListView)] = typeof(ListViewRenderer),
            [typeof(Switch)] = typeof(SwitchRenderer), [typeof(Page)] = typeof(PageRenderer),
        };
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, object> shownLists = new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, object>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Cell, ViewCellRenderer> shownCells = new System.Runtime.CompilerServices.ConditionalWeakTable<Cell, ViewCellRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        /// <summary>Shows the element and everything under it.</summary>
        internal static void Render(Element element, AContext context)
        {
            RenderOne(element, context);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Render(child, context);
        }

        internal static void RenderOne(Element element, AContext context)
        {
            if (element is VisualElement visual && GetRenderer(visual) == null)
            {
                var type = Registrar.Registered.GetHandlerType(visual.GetType());
                // The real platform gives every visual element a renderer. Here an unregistered
                // type gets one only when it carries effects, and only from these four bases.
                for (var t = visual.GetType(); type == null && visual.Effects.Count > 0 && t != null; t = t.BaseType)
                    baseRenderers.TryGetValue(t, out type);
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                    visual.SetValue(RendererProperty, renderer);
                    renderer.SetElement(visual);
                    visual.EffectControlProvider = (IEffectControlProvider)renderer;
                }
            }
            if (element is ListView list && !shownLists.TryGetValue(list, out _))
            {
                shownLists.Add(list, null);
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                items.CollectionChanged += (s, e) => ShowCells(list, context);
                items.GroupedCollectionChanged += (s, e) => ShowCells(list, context);
                ShowCells(list, context);
            }
        }

        /// <summary>The element goes: its effects are detached and its renderer let go.</summary>
        internal static void Remove(Element element)
        {
            if (element is VisualElement visual && GetRenderer(visual) != null)
            {
                visual.EffectControlProvider = null;
                GetRenderer(visual).Dispose();
                visual.ClearValue(RendererProperty);
            }
        }

        static void ShowCells(ListView list, AContext context)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cells = list.IsGroupingEnabled
                ? Enumerable.Range(0, items.Count).SelectMany(g => items.GetGroup(g).Cast<Cell>()).ToList()
                : items.Cast<Cell>().ToList();
            // Every cell is rendered as soon as the list holds it, where a real list view builds
            // rows only as they scroll into view and reuses them.
            foreach (var cell in cells.Where(c => c != null && !shownCells.TryGetValue(c, out _)))
            {
                var type = Registrar.Registered.GetHandlerType(cell.GetType()) ?? (cell is ViewCell ? typeof(ViewCellRenderer) : null);
                if (type == null || !typeof(ViewCellRenderer).IsAssignableFrom(type))
                    continue;
                var renderer = (ViewCellRenderer)Activator.CreateInstance(type);
                shownCells.Add(cell, renderer);
                renderer.GetCell(cell, null, GetRenderer(list) as global::Android.Views.ViewGroup, context);
            }
        }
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
            application.DescendantAdded += (s, e) =>
            {
                EnablePlatform(e.Element);
                if (Shows(e.Element))
                    Platform.RenderOne(e.Element, this);
            };
            application.DescendantRemoved += (s, e) => Platform.Remove(e.Element);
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
            Render(front);
            front.SendAppearing();
        }

        /// <summary>The page in front fills the screen and is rendered.</summary>
        void Render(Page page)
        {
            // The page gets the whole scaled screen, with no height going to a status bar or to a
            // navigation page's toolbar as on a device.
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            Platform.Render(page, this);
        }

        bool Shows(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element == front)
                    return true;
            return false;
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
            if (front != null)
                Render(front);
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
