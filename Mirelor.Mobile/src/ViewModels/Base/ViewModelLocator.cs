/*
 * Builds one static TinyIoC container on first use of the class and fills it with view models, API
 * clients, services and per-model database services. An attached bindable property then lets a
 * view request its view model. Setting the property triggers the change callback, which derives
 * the view model type from the view's type name, resolves it from the container and sets it as the
 * view's binding context. The static constructor runs before any static member is touched, so the
 * container is always filled before that callback resolves anything.
 */
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services;
using IO.Swagger.Api;
using System;
using TinyIoC;
using Xamarin.Forms;
using System.Reflection;
using Mirelor.Mobile.ViewModels.Screens;
using Mirelor.Mobile.Services.Database;
using Mirelor.Mobile.Helpers;

namespace Mirelor.Mobile.ViewModels.Base
{
    public class ViewModelLocator
    {

        /// <summary>
        /// Defaults to false. The callback ignores the new value, so any change of the value,
        /// including back to false, runs the wiring again.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutoWireViewModelChanged);


        /// <summary>
        /// Runs once per app domain, before the first access to any static member of this class.
        /// </summary>
        static ViewModelLocator()
        {
            _container = new TinyIoCContainer();

            // View models are registered by their concrete type so the locator can resolve them
            // from a Type found at runtime.
            _container.Register<LoginViewModel>();
            _container.Register<LoginMailViewModel>();
            
            _container.Register<NotificationViewModel>();
            
            _container.Register<UserViewModel>();
            _container.Register<IssuesViewModel>();
            _container.Register<AlertDetailsViewModel>();
            
            _container.Register<CustomerPerspectiveViewModel>();
            _container.Register<PerspectiveViewModel>();
            _container.Register<TabsViewModel>();

            // API clients are registered as ready-made instances, so every consumer receives that
            // same object.
            _container.Register<IAccountApi>(new AccountApi());
            _container.Register<IAlertApi>(new AlertApi());
            _container.Register<INotificationApi>(new NotificationApi());
            
            _container.Register<ICommentApi>(new CommentApi());
            _container.Register<ICustomerApi>(new CustomerApi());

            _container.Register<IPerspectiveApi>(new PerspectiveApi());
            _container.Register<IPushNotificationTokenApi>(new PushNotificationTokenApi());
            
            _container.Register<IInstanceApi>(new InstanceApi());
            // Interfaces are mapped to implementations. Constructor parameters of the
            // implementations are filled from this same container when they are resolved.
            _container.Register<IAuthenticationService, AuthenticationService>();
            _container.Register<IIssuesService, IssuesService>();

            _container.Register<INotificationService, NotificationService>();
            _container.Register<ICustomerService, CustomerService>();
            _container.Register<IPerspectiveService, PerspectiveService>();
            _container.Register<IPushNotificationTokenService, PushNotificationTokenService>();
            _container.Register<IInstanceServices, InstanceServices>();

            // The generic database service is closed once per model type. UserViewModel's
            // constructor, for example, relies on the User and TokenModel entries below.
            _container.Register<IDbService<Perspective>, DbService<Perspective>>();
            _container.Register<IDbService<CustomerDataResponse>, DbService<CustomerDataResponse>>();
            _container.Register<IDbService<AlertData>, DbService<AlertData>>();
            
            _container.Register<IDbService<Instance>, DbService<Instance>>();
            
            _container.Register<IDbService<Rule>, DbService<Rule>>();

            _container.Register<IDbService<Customer>, DbService<Customer>>();
            _container.Register<IDbService<InstanceDataResponse>, DbService<InstanceDataResponse>>();
            _container.Register<IDbService<PerspectiveFilter>, DbService<PerspectiveFilter>>();
            _container.Register<IDbService<Instances>, DbService<Instances>>();

            _container.Register<IDbService<UserList>, DbService<UserList>>();

            _container.Register<IDbService<NotificationList>, DbService<NotificationList>>();
             _container.Register<IDbService<PerspectiveOffline>, DbService<PerspectiveOffline>>();
            _container.Register<IDbService<Priority>, DbService<Priority>>();
            _container.Register<IDbService<User>, DbService<User>>();

            _container.Register<IDbService<AlertComment>, DbService<AlertComment>>();
            _container.Register<IDbService<TokenModel>, DbService<TokenModel>>();
             // These model types are registered against themselves so they can be resolved
             // directly.
             _container.Register<PerspectiveOffline, PerspectiveOffline>();
            _container.Register<Perspective, Perspective>();


        }

        /// <summary>
        /// Only the static constructor assigns this container. Other code reads it to resolve
        /// types.
        /// </summary>
        public static TinyIoCContainer _container { get; private set; }

        /// <summary>
        /// Standard attached-property getter, which lets XAML read
        /// ViewModelLocator.AutoWireViewModel.
        /// </summary>
        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(ViewModelLocator.AutoWireViewModelProperty);
        }

        /// <summary>
        /// Standard attached-property setter, used when XAML sets
        /// ViewModelLocator.AutoWireViewModel on a view.
        /// </summary>
        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(ViewModelLocator.AutoWireViewModelProperty, value);
        }

        /// <summary>
        /// The view model type is found by naming convention. For example,
        /// Mirelor.Mobile.Views.Screens.UserView maps to
        /// Mirelor.Mobile.ViewModels.Screens.UserViewModel in the same assembly.
        /// </summary>
        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // Only Element instances are wired. Any other bindable is left untouched.
                if (!(bindable is Element view))
                    return;

                var viewType = view.GetType();
                // Every ".Views." segment in the full type name is replaced, not only the first
                // one.
                var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
                var viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;
                // The result is assembly-qualified, for example
                // "...ViewModels.Screens.UserViewModel, <view assembly full name>", so
                // Type.GetType searches the view's own assembly.
                var viewModelName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}Model, {1}", viewName, viewAssemblyName);
                var viewModelType = Type.GetType(viewModelName);
                // If no type matches the convention, the view keeps its current binding context
                // and no error is raised.
                if (viewModelType == null)
                    return;
                // Resolving through the container fills the view model's constructor dependencies
                // from the registrations above.
                var viewModel = _container.Resolve(viewModelType);
                bindable.BindingContext = viewModel;
            }
            catch (Exception e)
            {
                // Any failure in the lookup or resolve is logged and swallowed. The view is then
                // left without a view model.
                ErrorHelper.Write(e);
            }
        }
    }
}
