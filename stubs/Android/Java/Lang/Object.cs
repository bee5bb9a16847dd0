// Stand-in for Java.Lang.Object (Mono.Android): the base of every Java-bound class.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
