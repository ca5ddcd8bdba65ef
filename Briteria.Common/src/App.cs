/*
 * Exposes the shared RRGlobal and StorageManager by resolving each one from the XLabs IoC resolver
 * every time the property is read.
 */
using Briteria.Storage;
using XLabs.Ioc;

namespace Briteria.Common {
    public static class App {
        public static RRGlobal Global {
            get {
                return Resolver.Resolve<RRGlobal>();
            }
        }

        public static StorageManager Storage {
            get {
                return Resolver.Resolve<StorageManager>();
            }
        }
    }
}
