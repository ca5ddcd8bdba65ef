using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Briteria.DataBuffer.DependencyResolver
{
    public static class IOC
    {
        /// <summary>
        /// Null until InitializeWith is called, and every method below dereferences it.
        /// </summary>
        public static TinyIoC.TinyIoCContainer Container { get; private set; }

        /// <summary>
        /// Initializes instance of inversion of control containter
        /// </summary>
        /// <param name="container">Container.</param>
        public static void InitializeWith(TinyIoC.TinyIoCContainer container)
        {
            Container = container;
        }

        /// <summary>
        /// Instancies an object of type T and all of its dependencies set in te container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        public static void Register<T>(T instance) where T : class
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            // Registers this exact instance, so resolving T afterwards yields this same object.
            Container.Register<T>(instance);
        }

        /// <summary>
        /// Return an existing instance of type T and all of its dependencies set in te container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="existing"></param>
        public static void Inject<T>(T existing) where T : class
        {
            if (existing == null)
                throw new ArgumentNullException("existing");

            Container.BuildUp(existing);
        }

        /// <summary>
        /// Resolve the object instanciated of type T and all of its dependencies set in te container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Resolve<T>(Type type)
        {
            // The cast to T throws InvalidCastException if the type resolves to something not
            // assignable to T.
            if (type == null)
                throw new ArgumentNullException("type");

            return (T)Container.Resolve(type);
        }

        /// <summary>
        /// Unlike the generic overloads, this one does not check type for null before passing it to
        /// the container.
        /// </summary>
        public static Object Resolve(Type type)
        {

            return Container.Resolve(type);
        }

        public static T Resolve<T>(Type type,string name)
        {
            if (type == null)
                throw new ArgumentNullException("type");

		    // Only null is rejected here; an empty name is passed on, unlike Resolve<T>(string),
		    // which also rejects empty names.
		    if (name == null)
		        throw new ArgumentNullException("name");	

            return (T)Container.Resolve(type,name);
        }

        /// <summary>
        /// Resolve the object instanciated of type T and all of its dependencies set in te container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Resolve<T>() where T : class
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Resolve an object of type TIntf and all of its dependencies by its name.
        /// </summary>
        /// <param name="name"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Resolve<T>(string name) where T : class
        {
            // Empty names are rejected as well as null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            return Container.Resolve<T>(name);
        }


        /// <summary>
        /// Resolve the objets instantiated of type T and all of its dependencies set in te container
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>IEnumerable of type T</returns>
        public static IEnumerable<T> ResolveAll<T>() where T : class
        {
            return Container.ResolveAll<T>();
        }
    }
}
