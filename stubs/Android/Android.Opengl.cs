// Plain stand-in for Android.Opengl and Javax.Microedition.Khronos of Mono.Android: the GL
// surface view the map renderer draws into, its renderer and config-chooser interfaces, and the
// EGL types they pass. There is no GL surface off a device: the view keeps what is set on it
// and runs the events queued for its GL thread in order on one thread of its own.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.Opengl
{
    public enum Rendermode
    {
        WhenDirty = 0,
        Continuously = 1,
    }

    public class GLSurfaceView : Android.Views.View
    {
        readonly BlockingCollection<Action> _events = new BlockingCollection<Action>();
        Thread _glThread;

        public GLSurfaceView(Android.Content.Context context) : base(context)
        {
        }

        public interface IRenderer : Android.Runtime.IJavaObject
        {
            void OnDrawFrame(Javax.Microedition.Khronos.Opengles.IGL10 gl);

            void OnSurfaceChanged(Javax.Microedition.Khronos.Opengles.IGL10 gl, int width, int height);

            void OnSurfaceCreated(Javax.Microedition.Khronos.Opengles.IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config);
        }

        public interface IEGLConfigChooser : Android.Runtime.IJavaObject
        {
            Javax.Microedition.Khronos.Egl.EGLConfig ChooseConfig(Javax.Microedition.Khronos.Egl.IEGL10 egl, Javax.Microedition.Khronos.Egl.EGLDisplay display);
        }

        public int EGLContextClientVersion { get; private set; }

        public IEGLConfigChooser EGLConfigChooser { get; private set; }

        public IRenderer Renderer { get; private set; }

        public bool PreserveEGLContextOnPause { get; set; }

        public Rendermode RenderMode { get; set; }

        public void SetEGLContextClientVersion(int version) => EGLContextClientVersion = version;

        public void SetEGLConfigChooser(IEGLConfigChooser configChooser) => EGLConfigChooser = configChooser;

        public void SetRenderer(IRenderer renderer)
        {
            if (Renderer != null) throw new InvalidOperationException("setRenderer has already been called for this instance.");
            Renderer = renderer;
            _glThread = new Thread(() =>
            {
                foreach (var action in _events.GetConsumingEnumerable()) action();
            }) { IsBackground = true, Name = "GLThread" };
            _glThread.Start();
        }

        /// <summary>Runs the action on the GL thread, after the ones queued before it.</summary>
        public void QueueEvent(Action action)
        {
            if (Renderer == null) throw new InvalidOperationException("No renderer: the GL thread is not running.");
            _events.Add(action);
        }
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL10 : Android.Runtime.IJavaObject
    {
    }
}

namespace Javax.Microedition.Khronos.Egl
{
    public class EGLConfig : Java.Lang.Object
    {
    }

    public class EGLDisplay : Java.Lang.Object
    {
    }

    public interface IEGL10 : Android.Runtime.IJavaObject
    {
        bool EglChooseConfig(EGLDisplay display, int[] attribList, EGLConfig[] configs, int configSize, int[] numConfig);
    }
}
