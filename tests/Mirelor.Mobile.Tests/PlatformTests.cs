/*
 * Checks what the other tests rest on. The first two tests launch the app on a fresh Phone and
 * then check two things: the Android head's renderer, effect and dependency-service registrations,
 * and the eye-icon toggle of the password field. The last two tests need no device. They pin how
 * TinyIoC picks lifetimes and constructors, and how AsyncLock hands itself from one waiter to the
 * next in order.
 */
using System.Threading.Tasks;
using Android.Text.Method;
using Android.Views;
using Mirelor.Mobile.Android2.CustomControls;
using Mirelor.Mobile.Android2.DependencyServices;
using Mirelor.Mobile.Android2.Effects;
using Mirelor.Mobile.CustomControls;
using Mirelor.Mobile.DependencyServices;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Services;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Mirelor.Mobile.Tests
{
    /// <summary>What the jobs rest on: the Android head's registrations, the container and the lock.</summary>
    public class PlatformTests
    {
        [Fact]
        public void AndroidRenderersEffectsAndServicesAreRegistered()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                Assert.Equal(typeof(CustomEntryRenderer), Registrar.Registered.GetHandlerType(typeof(CustomEntry)));
                Assert.Equal(typeof(CustomSwitchRenderer), Registrar.Registered.GetHandlerType(typeof(CustomSwitch)));
                // Let go before it has a native switch, it has no handler to unhook.
                phone.OnMain(() => new CustomSwitchRenderer(Android.App.Launcher.Current).Dispose());
                Assert.Equal(typeof(CustomListViewRenderer), Registrar.Registered.GetHandlerType(typeof(CustomListView)));
                Assert.IsType<EntryEffectAndroid>(Effect.Resolve("Mirelor.Mobile.Effects.EntryEffect"));
                Assert.IsType<ShowHideEffectAndroid>(Effect.Resolve("Mirelor.Mobile.Effects.ShowHidePassEffect"));
                Assert.IsType<StatusBar>(DependencyService.Get<IStatusBar>());
                Assert.IsType<ProgressLoader>(DependencyService.Get<IProgressLoader>());
                Assert.IsType<SqLiteAndriod>(DependencyService.Get<ISQLite>());
                // The path comes from the app's own service, yet must equal
                // Storage/Documents/Mirelor.db3 under the HOME folder that Phone set, so the
                // tests' direct SQLite reads open the app's database.
                Assert.Equal(phone.DatabasePath, DependencyService.Get<IDBFilePath>().GetDBFilePath("Mirelor.db3"));
            }
        }

        [Fact]
        public void EyeIconShowsAndHidesThePassword()
        {
            using (var phone = new Phone())
            {
                phone.Launch();
                var login = phone.WaitForPage<Views.LoginMailView>();
                Assert.IsType<LoginPageRenderer>(phone.OnMain(() => Platform.GetRenderer(login)));
                var renderer = phone.OnMain(() => (EntryRenderer)Platform.GetRenderer(login.FindByName<Entry>("Password")));
                var field = renderer.Control;
                // Sends a single finger-up event at x and a fixed y of 20 to the native view, and
                // returns whether the view consumed it.
                bool Touch(float x) => phone.OnMain(() => renderer.View.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, 20, 0)));

                // A touch near the left edge is not consumed and leaves the text masked.
                Assert.False(Touch(10));
                Assert.Same(PasswordTransformationMethod.Instance, field.TransformationMethod);
                // A touch 10 pixels inside the right edge hits the end icon: it unmasks the text
                // and swaps the icon to hide. The second touch at 262 restores the mask and the
                // show icon.
                Assert.True(Touch(field.Right - 10));
                Assert.Null(field.TransformationMethod);
                Assert.Equal(Android2.Resource.Drawable.hide, field.EndDrawableResource);
                Assert.True(Touch(field.Right - 10));
                Assert.Same(PasswordTransformationMethod.Instance, field.TransformationMethod);
                Assert.Equal(Android2.Resource.Drawable.show, field.EndDrawableResource);
            }
        }

        class Api { }
        class Store { public Store(Api api) { Api = api; } public Api Api { get; } }
        /// <summary>
        /// Three constructors, so that resolution has a real choice. Store is registered; string is
        /// not, so the (Store, string) constructor cannot be satisfied. The empty constructor would
        /// leave Store null.
        /// </summary>
        class Worker
        {
            public Worker() { }
            public Worker(Store store, Api api) { Store = store; }
            public Worker(Store store, string name) { }
            public Store Store { get; }
        }

        [Fact]
        public void ContainerKeepsLifetimesAndInjectsTheRichestConstructor()
        {
            var container = new TinyIoCContainer();
            var api = new Api();
            // Registering an instance makes every Resolve<Api> return that same object.
            container.Register(api);
            container.Register<Store>();
            container.Register<IAuthenticationService, AuthenticationService>();

            Assert.Same(api, container.Resolve<Api>());
            // A concrete type registered without an instance is built anew on each resolve.
            Assert.NotSame(container.Resolve<Store>(), container.Resolve<Store>());
            // Worker is not registered, yet it still resolves. The non-null Store carrying the
            // registered Api proves the (Store, Api) constructor was chosen.
            var worker = (Worker)container.Resolve(typeof(Worker));
            Assert.Same(api, worker.Store.Api);
            // The mapping alone does not make the service resolvable in this container; the test
            // pins that resolving it throws.
            Assert.Throws<TinyIoCResolutionException>(() => container.Resolve<IAuthenticationService>());

            // Once registered as a type-to-type mapping, Worker resolves to one shared instance.
            container.Register<Worker, Worker>();
            Assert.Same(container.Resolve<Worker>(), container.Resolve<Worker>());
        }

        [Fact]
        public async Task AsyncLockLetsOneHolderInAtATime()
        {
            var mutex = new AsyncLock();
            var first = mutex.LockAsync();
            // With no holder, the first request is granted at once. The two requests after it
            // queue, and the second stays pending until the first is disposed.
            Assert.True(first.IsCompleted);
            var second = mutex.LockAsync();
            var third = mutex.LockAsync();
            Assert.False(second.IsCompleted);

            (await first).Dispose();
            (await second).Dispose();
            using (await third) { }
            // After every holder has let go, a fresh request is granted immediately again.
            Assert.True(mutex.LockAsync().IsCompleted);
        }
    }
}
