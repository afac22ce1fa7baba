namespace TinyIoC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Thrown when a type can't be resolved: nothing is registered for it and it can't be built.
    /// </summary>
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type) : base("Unable to resolve type: " + type.FullName) { }

        public TinyIoCResolutionException(Type type, Exception innerException) : base("Unable to resolve type: " + type.FullName, innerException) { }
    }

    /// <summary>
    /// Options of one registration.
    /// </summary>
    public sealed class RegisterOptions
    {
        readonly TinyIoCContainer.Registration _registration;

        internal RegisterOptions(TinyIoCContainer.Registration registration)
        {
            _registration = registration;
        }

        /// <summary>One instance, built on first resolve and handed out after.</summary>
        public RegisterOptions AsSingleton()
        {
            _registration.Singleton = true;
            return this;
        }

        /// <summary>A new instance on every resolve.</summary>
        public RegisterOptions AsMultiInstance()
        {
            // Clearing Instance means that even a registration made with an instance builds a new
            // one on the next resolve.
            _registration.Singleton = false;
            _registration.Instance = null;
            return this;
        }
    }

    /// <summary>
    /// Service container: registrations by type and optional name, and construction of
    /// registered or concrete types through their largest constructor whose parameters all
    /// resolve.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        internal sealed class Registration
        {
            public Type ImplementationType;
            public object Instance;
            public bool Singleton;
        }

        readonly object _lock = new object();
        readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            // Multi-instance by default for type registrations, as TinyIoC does.
            return Add(typeof(RegisterType), string.Empty, new Registration { ImplementationType = typeof(RegisterImplementation) });
        }

        public RegisterOptions Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            return Register(instance, string.Empty);
        }

        public RegisterOptions Register<RegisterType>(RegisterType instance, string name) where RegisterType : class
        {
            // An instance registration is a singleton that returns the given object. Its
            // ImplementationType is the object's runtime type.
            return Add(typeof(RegisterType), name, new Registration { ImplementationType = instance.GetType(), Instance = instance, Singleton = true });
        }

        RegisterOptions Add(Type type, string name, Registration registration)
        {
            // A later registration for the same type and name replaces the earlier one. A null
            // name is the same as the unnamed registration.
            lock (_lock) _registrations[(type, name ?? string.Empty)] = registration;
            return new RegisterOptions(registration);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            // An unregistered concrete type is built rather than rejected.
            return (ResolveType)Resolve(typeof(ResolveType), string.Empty, UnregisteredResolutionActions.AttemptResolve);
        }

        public ResolveType Resolve<ResolveType>(string name) where ResolveType : class
        {
            // A named resolve fails when that name is not registered, without falling back to the
            // unnamed registration.
            return (ResolveType)Resolve(typeof(ResolveType), name, UnregisteredResolutionActions.AttemptResolve, NamedResolutionFailureActions.Fail);
        }

        public bool TryResolve<ResolveType>(out ResolveType resolvedType) where ResolveType : class
        {
            // Only resolution failures give false. Other exceptions pass through.
            try
            {
                resolvedType = (ResolveType)Resolve(typeof(ResolveType), string.Empty, UnregisteredResolutionActions.AttemptResolve);
                return true;
            }
            catch (TinyIoCResolutionException)
            {
                resolvedType = null;
                return false;
            }
        }

        object Resolve(Type type, string name, UnregisteredResolutionActions unregistered,
                       NamedResolutionFailureActions namedFailure = NamedResolutionFailureActions.AttemptUnnamedResolution)
        {
            Registration registration;
            lock (_lock)
            {
                // Falls back to the unnamed registration only for a named lookup that allows it.
                if (!_registrations.TryGetValue((type, name ?? string.Empty), out registration) &&
                    !string.IsNullOrEmpty(name) && namedFailure == NamedResolutionFailureActions.AttemptUnnamedResolution)
                {
                    _registrations.TryGetValue((type, string.Empty), out registration);
                }
            }

            if (registration == null)
            {
                if (!string.IsNullOrEmpty(name) && namedFailure == NamedResolutionFailureActions.Fail)
                    throw new TinyIoCResolutionException(type);
                if (unregistered == UnregisteredResolutionActions.Fail ||
                    (unregistered == UnregisteredResolutionActions.GenericsOnly && !type.IsGenericType))
                    throw new TinyIoCResolutionException(type);
                // Unregistered types are built on every resolve and never cached.
                return Construct(type);
            }

            if (registration.Instance != null) return registration.Instance;
            // Construction runs outside the lock, so a constructor can resolve its own
            // dependencies. Two threads may both build a singleton, but only the first one stored
            // is ever returned.
            var instance = Construct(registration.ImplementationType);
            if (registration.Singleton)
            {
                lock (_lock)
                {
                    if (registration.Instance == null) registration.Instance = instance;
                    instance = registration.Instance;
                }
            }
            return instance;
        }

        object Construct(Type type)
        {
            // These types can't be built by calling a constructor.
            if (type.IsAbstract || type.IsInterface || type.IsPrimitive || type == typeof(string))
                throw new TinyIoCResolutionException(type);

            Exception lastError = null;
            // Constructors are tried from the most parameters down. If any parameter of one fails
            // to resolve, the next is tried.
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                try
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // Parameters are always resolved unnamed.
                        arguments[i] = Resolve(parameters[i].ParameterType, string.Empty, UnregisteredResolutionActions.AttemptResolve);
                    }
                }
                catch (TinyIoCResolutionException e)
                {
                    lastError = e;
                    continue;
                }
                try
                {
                    // An exception thrown by the constructor itself is wrapped and not retried
                    // with a smaller constructor.
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e)
                {
                    throw new TinyIoCResolutionException(type, e.InnerException);
                }
            }
            // Reached when no constructor could be used. It carries the last parameter failure,
            // which is null when the type has no public constructor.
            throw new TinyIoCResolutionException(type, lastError);
        }
    }
}
