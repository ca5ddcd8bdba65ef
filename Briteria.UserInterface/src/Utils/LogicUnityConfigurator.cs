using Briteria.BusinessLogic;
using Briteria.DataBuffer.DependencyResolver;
using TinyIoC;

namespace DataManager
{
    public static class LogicUnityConfigurator
    {
        public static void RegisterTypes(TinyIoCContainer container)
        {
            // IOC gets the container before RepoRRManager.Initialize runs.
            IOC.InitializeWith(container);
            RepoRRManager.Initialize();
        }
    }
}

namespace Briteria.BusinessLogic
{
    public static class LogicUnityConfigurator
    {
        /// <summary>
        /// This overload never uses the container.
        /// </summary>
        public static void RegisterTypes(TinyIoCContainer container)
        {
            RepoManager.Initialize();
        }
    }
}
