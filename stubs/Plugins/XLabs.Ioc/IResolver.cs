// Stand-in for XLabs.Ioc.IResolver (XLabs.IoC).
namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }
}
