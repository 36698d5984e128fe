// Stand-in for DryIoc, which no registry here serves: a small dependency-injection container with
// only the members the app calls. It builds registered types through their widest public
// constructor, keeps one instance per singleton registration, and follows the defaults set through
// Rules (default reuse, and keeping the first registration of a type registered again).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DryIoc
{
    public interface IReuse
    {
    }

    public static class Reuse
    {
        public static readonly IReuse Singleton = new SingletonReuse();

        private sealed class SingletonReuse : IReuse
        {
        }
    }

    public enum IfAlreadyRegistered
    {
        Keep
    }

    public sealed class Setup
    {
        private Setup(bool allowDisposableTransient)
        {
            AllowDisposableTransient = allowDisposableTransient;
        }

        public bool AllowDisposableTransient { get; }

        public static Setup With(bool allowDisposableTransient = false) => new Setup(allowDisposableTransient);
    }

    /// <summary>
    /// The container's defaults; each With method changes them in place.
    /// </summary>
    public sealed class Rules
    {
        public IReuse DefaultReuse { get; private set; }

        /// <summary>
        /// Null means a later registration replaces the earlier one.
        /// </summary>
        public IfAlreadyRegistered? DefaultIfAlreadyRegistered { get; private set; }

        public Rules WithDefaultReuse(IReuse reuse)
        {
            DefaultReuse = reuse;
            return this;
        }

        public Rules WithDefaultIfAlreadyRegistered(IfAlreadyRegistered rule)
        {
            DefaultIfAlreadyRegistered = rule;
            return this;
        }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message)
        {
        }
    }

    public interface IContainer : IServiceProvider
    {
        Rules Rules { get; }

        void Register<TService, TImplementation>(IReuse reuse = null, Setup setup = null) where TImplementation : TService;

        void Register<TService>(IReuse reuse = null, Setup setup = null);

        object Resolve(Type serviceType);
    }

    public class Container : IContainer
    {
        private readonly object sync = new object();
        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();

        public Rules Rules { get; } = new Rules();

        public void Register<TService, TImplementation>(IReuse reuse = null, Setup setup = null) where TImplementation : TService
        {
            Add(typeof(TService), typeof(TImplementation), reuse, setup);
        }

        public void Register<TService>(IReuse reuse = null, Setup setup = null)
        {
            Add(typeof(TService), typeof(TService), reuse, setup);
        }

        /// <summary>
        /// Throws a ContainerException for a type that is not registered, or that has a dependency
        /// which is not.
        /// </summary>
        public object Resolve(Type serviceType)
        {
            return Resolve(serviceType, new Stack<Type>());
        }

        /// <summary>
        /// Returns null for a type that is not registered, instead of throwing.
        /// </summary>
        public object GetService(Type serviceType)
        {
            lock (sync)
            {
                if (serviceType == null || !registrations.ContainsKey(serviceType)) return null;
            }
            return Resolve(serviceType);
        }

        private void Add(Type serviceType, Type implementationType, IReuse reuse, Setup setup)
        {
            reuse = reuse ?? Rules.DefaultReuse;

            // As in the real container, a transient that must be disposed is refused unless the
            // setup allows it, since nothing would dispose it.
            if (reuse == null && typeof(IDisposable).IsAssignableFrom(implementationType) && setup?.AllowDisposableTransient != true)
            {
                throw new ContainerException($"Registering disposable transient {implementationType} without allowDisposableTransient.");
            }

            lock (sync)
            {
                if (registrations.ContainsKey(serviceType) && Rules.DefaultIfAlreadyRegistered == IfAlreadyRegistered.Keep) return;
                registrations[serviceType] = new Registration(implementationType, reuse);
            }
        }

        private object Resolve(Type serviceType, Stack<Type> path)
        {
            Registration registration;
            lock (sync)
            {
                if (serviceType == null || !registrations.TryGetValue(serviceType, out registration))
                {
                    throw new ContainerException($"Unable to resolve {serviceType}: it is not registered.");
                }
            }

            if (path.Contains(serviceType))
            {
                throw new ContainerException($"Recursive dependency on {serviceType}.");
            }

            if (registration.Reuse == null) return Create(registration.ImplementationType, serviceType, path);

            // Built once, under the registration's own lock, so two threads never get two
            // instances.
            lock (registration)
            {
                if (registration.Instance == null)
                {
                    registration.Instance = Create(registration.ImplementationType, serviceType, path);
                }
                return registration.Instance;
            }
        }

        private object Create(Type implementationType, Type serviceType, Stack<Type> path)
        {
            var constructor = implementationType.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new ContainerException($"{implementationType} has no public constructor.");
            }

            path.Push(serviceType);
            try
            {
                var arguments = constructor.GetParameters()
                    .Select(p => Resolve(p.ParameterType, path))
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            finally
            {
                path.Pop();
            }
        }

        private sealed class Registration
        {
            public Registration(Type implementationType, IReuse reuse)
            {
                ImplementationType = implementationType;
                Reuse = reuse;
            }

            public Type ImplementationType { get; }

            public IReuse Reuse { get; }

            public object Instance { get; set; }
        }
    }
}
