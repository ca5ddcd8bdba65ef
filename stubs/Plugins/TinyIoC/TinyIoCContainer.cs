// Stand-in for TinyIoC's TinyIoCContainer (TinyIoC; its two enums are the project's own, in Briteria.DataBuffer/src/TinyIoC):
// instances registered by type and name, resolved, listed and injected into public properties.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        readonly Dictionary<(Type, string), object> _instances = new Dictionary<(Type, string), object>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            lock (_instances)
                _instances[(typeof(RegisterType), string.Empty)] = instance;
        }

        public bool TryResolve<ResolveType>(out ResolveType resolvedType) where ResolveType : class
        {
            lock (_instances)
            {
                var found = _instances.TryGetValue((typeof(ResolveType), string.Empty), out var value);
                resolvedType = value as ResolveType;
                return found;
            }
        }

        public object Resolve(Type resolveType)
        {
            return Resolve(resolveType, string.Empty);
        }

        public object Resolve(Type resolveType, string name)
        {
            lock (_instances)
            {
                if (_instances.TryGetValue((resolveType, name), out var value))
                    return value;
            }
            // Any unregistered type throws InvalidOperationException here, whereas TinyIoC would
            // construct an unregistered concrete class and otherwise throws
            // TinyIoCResolutionException.
            throw new InvalidOperationException("Unable to resolve type: " + resolveType.FullName);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public ResolveType Resolve<ResolveType>(string name) where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType), name);
        }

        public IEnumerable<ResolveType> ResolveAll<ResolveType>() where ResolveType : class
        {
            lock (_instances)
                return _instances.Where(r => r.Key.Item1 == typeof(ResolveType)).Select(r => (ResolveType)r.Value).ToList();
        }

        /// <summary>Sets each public writable property that is still null and whose type is registered.</summary>
        public void BuildUp(object input)
        {
            foreach (var property in input.GetType().GetProperties().Where(p => p.CanWrite && p.GetValue(input) == null))
            {
                lock (_instances)
                {
                    if (_instances.TryGetValue((property.PropertyType, string.Empty), out var value))
                        property.SetValue(input, value);
                }
            }
        }
    }
}
