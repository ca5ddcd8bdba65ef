// Stand-in for XLabs.Ioc.TinyIOC.TinyResolver (XLabs.IoC.TinyIoC): resolves from a TinyIoC container, null when
// the type is not registered.
using TinyIoC;

namespace XLabs.Ioc.TinyIOC
{
    public class TinyResolver : IResolver
    {
        readonly TinyIoCContainer _container;

        public TinyResolver(TinyIoCContainer container)
        {
            _container = container;
        }

        public T Resolve<T>() where T : class
        {
            return _container.TryResolve(out T instance) ? instance : null;
        }
    }
}
