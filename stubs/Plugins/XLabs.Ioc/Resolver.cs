// Stand-in for XLabs.Ioc.Resolver (XLabs.IoC): the app-wide resolver the app sets once (a TinyResolver).
using System;

namespace XLabs.Ioc
{
    public static class Resolver
    {
        static IResolver _resolver;

        public static bool IsSet => _resolver != null;

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        public static T Resolve<T>() where T : class
        {
            if (_resolver == null)
                throw new InvalidOperationException("IResolver instance has not been set.");
            return _resolver.Resolve<T>();
        }
    }
}
