// Plain stand-in for the Java interop base types of Mono.Android: the peer object that Java
// types derive from, and its marker interfaces. Nothing crosses to a Java VM.
using System;

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    /// <summary>Resource ids are fixed at build time here; there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, Java.Interop.IJavaPeerable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
