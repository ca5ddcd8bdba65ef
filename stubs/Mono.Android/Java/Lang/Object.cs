// Stand-in for Java.Lang.Object (Mono.Android).
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public virtual void Dispose() => Dispose(true);

        /// <summary>
        /// Releases nothing, unlike Mono.Android, where Dispose releases the Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
