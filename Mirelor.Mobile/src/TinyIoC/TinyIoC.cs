#if !USE_OBJECT_FACTORY
using System.Linq.Expressions;
#endif
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    #region Public API

    #region Public Enumerations

    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Attempt unnamed resolution of type if name key is not found
        /// </summary>
        AttemptUnnamedResolution,

        /// <summary>
        /// Fail resolution if type/name key is not found
        /// </summary>
        Fail
    }

    /// <summary>
    /// Duplicate registration action
    /// </summary>
    public enum DuplicateImplementationActions
    {
        RegisterSingle,

        RegisterMultiple,

        Fail,
    }

    /// <summary>
    /// Methods of resolving a type
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to "new" up the unregistered type
        /// </summary>
        AttemptResolve,

        Fail,

        GenericsOnly
    }

    #endregion

    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type)
            : base("Unable to resolve type: " + type.FullName)
        {
        }
    }

    /// <summary>
    /// Registrations by type: a type registered alone gives a new instance on each resolve, a
    /// given instance is returned as it is, and an interface-to-class registration gives one
    /// shared instance. Constructors are injected with the one that has the most parameters the
    /// container can resolve; unregistered concrete types are built the same way.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();
        private readonly object _padlock = new object();

        public void Register<RegisterType>() where RegisterType : class
        {
            Set(typeof(RegisterType), () => Construct(typeof(RegisterType)));
        }

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            Set(typeof(RegisterType), () => instance);
        }

        public void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            object single = null;
            Set(typeof(RegisterType), () => single ?? (single = Construct(typeof(RegisterImplementation))));
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public object Resolve(Type resolveType)
        {
            lock (_padlock)
            {
                return _registrations.TryGetValue(resolveType, out var factory) ? factory() : Construct(resolveType);
            }
        }

        private void Set(Type type, Func<object> factory)
        {
            lock (_padlock)
                _registrations[type] = factory;
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (_registrations.ContainsKey(type))
                return true;
            var info = type.GetTypeInfo();
            if (!info.IsClass || info.IsAbstract || type == typeof(string) || !visiting.Add(type))
                return false;
            var resolvable = info.DeclaredConstructors.Any(c => c.IsPublic && !c.IsStatic && c.GetParameters().All(p => CanResolve(p.ParameterType, visiting)));
            visiting.Remove(type);
            return resolvable;
        }

        private object Construct(Type type)
        {
            var constructor = type.GetTypeInfo().DeclaredConstructors
                .Where(c => c.IsPublic && !c.IsStatic)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, new HashSet<Type>())));
            if (constructor == null)
                throw new TinyIoCResolutionException(type);
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
    #endregion
}
