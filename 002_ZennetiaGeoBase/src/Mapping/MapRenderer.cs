/*
 * Hosts a Map element on Android inside an OpenGL ES 2 GLSurfaceView, whose surface config comes
 * from MSAAChooser. Raw touches go first to a GestureDetector for taps and then to a small
 * None/Pan/Pinch state machine. That state machine queues pan and pinch coordinates onto the GL
 * thread as calls on the world's camera. The nested Renderer draws each frame and runs map setup
 * when a surface is created. SaveImage reads the rendered pixels back, repacks and flips them, and
 * writes them as a PNG.
 */
namespace Zennetia.GeoBase.Mapping
{
    using System;
    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.Opengl;
    using global::Android.Runtime;
    using global::Android.Views;
    using global::Android.Util;
    using Javax.Microedition.Khronos.Egl;
    using Javax.Microedition.Khronos.Opengles;
    using Mapping;
    using OpenGL;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using String = System.String;

    internal class MapRenderer : ViewRenderer<Map, GLSurfaceView>
    {
        /// <summary>
        /// Turns the byte readback into the int pixels that Bitmap.CreateBitmap takes: the bytes
        /// are packed first and then the rows are flipped vertically in place.
        /// </summary>
        private static int[] AdjustPixels(byte[] pixelsRgba, int width, int height)
        {
            var asIntArgb = ToIntArrayArgb(pixelsRgba, width, height);
            FlipArray(ref asIntArgb, width, height);
            return asIntArgb;
        }

        /// <summary>
        /// Packs four bytes per pixel into one int, so pixelsRgba must hold at least width*height*4
        /// bytes. Whatever the local names say, byte 0 lands in bits 16–23, byte 1 in 8–15, byte 2
        /// in 0–7 and byte 3 in 24–31; e.g. bytes 10,20,30,255 give 0xFF0A141E. Bytes are unsigned,
        /// so nothing sign-extends, but an alpha of 128 or more makes the int negative.
        /// </summary>
        private static int[] ToIntArrayArgb(byte[] pixelsRgba, int width, int height)
        {
            var pix = new int[width * height];
            for (var i = 0; i < pix.Length; ++i)
            {
                var alpha = pixelsRgba[i * 4 + 3];
                var blue = pixelsRgba[i * 4];
                var green = pixelsRgba[i * 4 + 1];
                var red = pixelsRgba[i * 4 + 2];
                var convertedByte = (alpha << 24) | (blue << 16) | (green << 8) | (red);
                pix[i] = convertedByte;
            }
            return pix;
        }

        /// <summary>
        /// Reverses the row order by swapping row r with row height-1-r. The loop runs while row*2
        /// &lt; height, so for height 5 rows 0↔4 and 1↔3 swap and row 2 swaps with itself; for
        /// height 4 rows 0↔3 and 1↔2 swap.
        /// </summary>
        private static void FlipArray(ref int[] pixelData, int width, int height)
        {
            for (var row = 0; row * 2 < height; row++)
            {
                var rowStart1 = row * width;
                var rowStart2 = (height - row - 1) * width;
                for (var col = 0; col < width; col++)
                {
                    var temp = pixelData[rowStart1 + col];
                    pixelData[rowStart1 + col] = pixelData[rowStart2 + col];
                    pixelData[rowStart2 + col] = temp;
                }
            }
        }

        /// <summary>
        /// Last known raw pixel positions of the first (_x1,_y1) and second (_x2,_y2) finger, kept
        /// between Move events and handed to the camera helpers.
        /// </summary>
        private double _x1, _y1, _x2, _y2;
        private GLSurfaceView _glSurfaceView;
        private Renderer _renderer;
        /// <summary>
        /// Where the first finger went down; the pan distance is measured from this point.
        /// </summary>
        private double _startX, _startY;
        private GestureDetector _tapDetector;
        /// <summary>
        /// Density-independent: it is multiplied by Map.DisplayDensity before the comparison, so at
        /// density 2 a finger must move more than 20 pixels before a pan begins.
        /// </summary>
        private const double PanMoveThreshold = 10;
        private TouchState _touchState;
        /// <summary>
        /// Once set, later moves keep panning even if the finger comes back near its start, and
        /// PanStarted and OnPan fire only once per gesture.
        /// </summary>
        private bool _hasPanned;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            // Detaching (no new element) leaves the existing control and renderer in place.
            if (e.NewElement == null)
            {
                return;
            }

            // The GLSurfaceView is built only on the first element; PreserveEGLContextOnPause asks
            // Android to keep its GL context across a pause.
            var view = Control;
            if (view == null)
            {
                view = new GLSurfaceView(Context);
                view.SetEGLContextClientVersion(2);
                view.SetEGLConfigChooser(new MSAAChooser());
                view.PreserveEGLContextOnPause = true;
                SetNativeControl(view);
                _glSurfaceView = view;
            }

            // GLSurfaceView allows SetRenderer only once per view, so a kept control reuses its
            // renderer with the new element.
            Element.SaveImageAction = SaveImage;

            if (_renderer == null)
            {
                _renderer = new Renderer(Element);
                view.SetRenderer(_renderer);
            }
            else
            {
                _renderer.SetMap(Element);
            }
            // Continuous mode makes the GL thread call OnDrawFrame repeatedly; whether anything is
            // drawn is up to Map.IsRendering.
            Control.RenderMode = Rendermode.Continuously;
            // A new detector is built for each element so that tap callbacks reach the current
            // map.
            _tapDetector = new GestureDetector(new GestureListener(Element));
        }

        /// <summary>
        /// Android pointer ids of the two tracked fingers, with -1 meaning none. Ids are kept
        /// rather than indexes because a finger's index can change between events while its id
        /// stays fixed.
        /// </summary>
        int _firstPointerId = -1;
        int _secondPointerId = -1;

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Taps the detector recognises are consumed before pan and pinch handling, and events
            // are also swallowed while the map is not interactive or has no world yet. Every path
            // returns true, so this view keeps the whole touch stream.
            if (_tapDetector.OnTouchEvent(e) || !Element.Delegate.IsInteractive || World == null)
            {
                return true;
            }

            var action = e.ActionMasked;
            switch (action)
            {
                // First touch
                case MotionEventActions.Down:
                {
                        var index = e.ActionIndex;
                        var pointerId = e.GetPointerId(e.ActionIndex);
                        _touchState = TouchState.Pan;
                        _firstPointerId = pointerId;
                        _secondPointerId = -1;
                        _x1 = e.GetX(index);
                        _y1 = e.GetY(index);
                        _startX = _x1;
                        _startY = _y1;
                        _hasPanned = false;
                        Element.IsPinching = false;
                    }
                    break;

                // Pinch starts
                case MotionEventActions.PointerDown:
                {
                    // Only a second finger arriving during a pan starts a pinch; a third finger,
                    // or one arriving with no active gesture, is ignored. The first finger's last
                    // stored position serves as the pinch's other point.
                    if (_touchState == TouchState.Pan)
                    {
                            var index = e.ActionIndex;
                            var pointerId = e.GetPointerId(e.ActionIndex);
                            _touchState = TouchState.Pinch;
                            _secondPointerId = pointerId;
                            _x2 = e.GetX(index);
                            _y2 = e.GetY(index);
                            Element.IsPinching = true;
                            Element.IsPanning = false;
                            Element.Delegate.OnPinch();
                            PinchStarted(_x1, _y1, _x2, _y2);

                        }
                    }
                    break;

                // Lifting any finger, not only the last one, ends the whole gesture: after a pinch
                // the remaining finger does not resume panning, and its moves are ignored until a
                // new Down.
                case MotionEventActions.PointerUp:
                case MotionEventActions.Up:
                {
                        _touchState = TouchState.None;
                        _firstPointerId = _secondPointerId = -1;
                        Element.IsPanning = Element.IsPinching = false;
                        TouchesEnded();

                    }
                    break;

                // Moving
                case MotionEventActions.Move:
                {
                        if (_touchState == TouchState.Pan)
                        {
                            // FindPointerIndex gives -1 when that finger is missing from the
                            // event, and then the move is skipped.
                            var pointerIndex = e.FindPointerIndex(_firstPointerId);
                            if (pointerIndex >= 0)
                            {
                                _x1 = e.GetX(pointerIndex);
                                _y1 = e.GetY(pointerIndex);
                                // Straight-line distance from the start, e.g. 12 px right and 16
                                // px down gives 20.
                                var distant = Math.Sqrt(Math.Pow(_x1 - _startX, 2) + Math.Pow(_y1 - _startY, 2));
                                if (_hasPanned || distant > PanMoveThreshold * Map.DisplayDensity)
                                {
                                    if (!_hasPanned)
                                    {
                                        // The pan starts at the point where the threshold was
                                        // crossed, not at the touch-down point.
                                        PanStarted(_x1, _y1);
                                        Element.Delegate.OnPan();
                                        _hasPanned = true;
                                        Element.IsPanning = true;
                                    }
                                    PanMoved(_x1, _y1);
                                }
                            }
                        }
                        else if (_touchState == TouchState.Pinch)
                        {
                            var firstIndex = e.FindPointerIndex(_firstPointerId);
                            var secondIndex = e.FindPointerIndex(_secondPointerId);
                            // Both fingers must still be present; otherwise the move is dropped
                            // and the previous positions stay.
                            if (firstIndex >= 0 && secondIndex >= 0)
                            {
                                _x1 = e.GetX(firstIndex);
                                _y1 = e.GetY(firstIndex);
                                _x2 = e.GetX(secondIndex);
                                _y2 = e.GetY(secondIndex);
                                PinchMoved(_x1, _y1, _x2, _y2);
                            }
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Posts the action to the GLSurfaceView's render thread, where queued actions run in order
        /// between frames, so the camera gesture calls run there rather than on the touch thread.
        /// </summary>
        private void Invoke(Action action)
        {
            _glSurfaceView.QueueEvent(action);
        }

        public unsafe void SaveImage(string filePath)
        {
            // Runs on the caller's thread, not through Invoke; the window size is truncated to
            // whole pixels.
            var width = (int)World.Camera.WindowWidth();
            var height = (int)World.Camera.WindowHeight();
            
            // Four bytes per pixel. With a zero width or height the array is empty, and taking
            // &pixelArray[0] then throws.
            var pixelArray = new byte[width * height * 4];
            // fixed pins the array so that ReadImageData can write through the raw pointer.
            fixed (byte* pix = &pixelArray[0])
            {
                World.ReadImageData((IntPtr)pix);
            }
            
            var adjustedBytes = AdjustPixels(pixelArray, width, height);

            // File.Create overwrites any existing file at filePath; PNG output is lossless, so the
            // quality argument of 100 does not change the result.
            using (var stream = System.IO.File.Create(filePath))
            {
                var bitmap = Bitmap.CreateBitmap(adjustedBytes, width, height, Bitmap.Config.Argb8888);
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            }
        }

        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly Map _element;

            public GestureListener(Map element)
            {
                _element = element;
            }

            public override void OnLongPress(MotionEvent e)
            {
                _element.LongTapped(GetPoint(e));
                base.OnLongPress(e);
            }

            /// <summary>
            /// GestureDetector calls this only once no second tap follows, so a double tap reaches
            /// DoubleTapped without a Tapped before it.
            /// </summary>
            public override bool OnSingleTapConfirmed(MotionEvent e)
            {
                _element.Tapped(GetPoint(e));
                return base.OnSingleTapConfirmed(e);
            }

            public override bool OnDoubleTap(MotionEvent e)
            {
                _element.DoubleTapped(GetPoint(e));
                return base.OnDoubleTap(e);
            }

            /// <summary>
            /// Converts raw pixels to density-independent units for the Map's tap events, e.g. x
            /// 300 at density 2 gives 150.
            /// </summary>
            private static Xamarin.Forms.Point GetPoint(MotionEvent e)
            {
                return new Xamarin.Forms.Point(e.GetX(e.ActionIndex) / Map.DisplayDensity, e.GetY(e.ActionIndex) / Map.DisplayDensity);
            }
        }

        /// <summary>
        /// Receives the GLSurfaceView callbacks on the GL thread and holds a Map reference that
        /// SetMap can replace.
        /// </summary>
        private class Renderer : Java.Lang.Object, GLSurfaceView.IRenderer
        {
            private Map _map;

            public Renderer(Map map)
            {
                _map = map;
            }

            public void SetMap(Map map)
            {
                _map = map;
            }

            public void OnDrawFrame(IGL10 gl)
            {
                // Called for every frame in continuous mode; frames are skipped while
                // Map.IsRendering is false.
                if (_map.IsRendering)
                {
                    _map.Render();
                }
            }

            /// <summary>
            /// Surface size changes are not passed on to the map here.
            /// </summary>
            public void OnSurfaceChanged(IGL10 gl, int width, int height)
            {
            }

            /// <summary>
            /// Can run again whenever a new surface or context is created, so Map.Setup may be
            /// called more than once.
            /// </summary>
            public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
            {
                _map.Setup();
            }
        }

        private enum TouchState
        {
            None,
            Pan,
            Pinch
        }

        public MapRenderer()
        {
        }

        public void PanStarted(double x, double y)
        {
            // x and y are captured as values, so later touch updates to the fields cannot change a
            // call already queued; World.Camera is read when the action runs on the GL thread.
            Invoke(() => World.Camera.PanStarted(x, y));
        }

        public void PanMoved(double x, double y)
        {
            Invoke(() => World.Camera.PanMoved(x, y));
        }

        public void PinchStarted(double x1, double y1, double x2, double y2)
        {
            Invoke(() => World.Camera.PinchStarted(x1, y1, x2, y2));
        }

        public void PinchMoved(double x1, double y1, double x2, double y2)
        {
            Invoke(() => World.Camera.PinchMoved(x1, y1, x2, y2));
        }

        public void TouchesEnded()
        {
            // Unlike the lambdas above, the method group evaluates World.Camera now, on the touch
            // thread, and binds the delegate to that camera.
            Invoke(World.Camera.TouchesEnded);
        }

        /// <summary>
        /// Read from the element on each access, so it is null until the Map has a world;
        /// OnTouchEvent checks for that.
        /// </summary>
        private World World
        {
            get { return Element.World; }
        }
    }

    /// <summary>
    /// Supplies the GLSurfaceView's surface config, first asking with the samples attribute set to
    /// 1 and then falling back to 0.
    /// </summary>
    internal class MSAAChooser : Java.Lang.Object, GLSurfaceView.IEGLConfigChooser
    {
        private static EGLConfig TryGetConfig(IEGL10 egl, EGLDisplay display, bool useFakeSampling)
        {
            var configSpec = new[] {
                12324, 8,//EGL10.EglRedSize, 8,
                12323, 8,//EGL10.EglGreenSize, 8,
                12322, 8,//EGL10.EglBlueSize, 8,
                12321, 8,//EGL10.EglAlphaSize, 8,
                12325, 16,//EGL10.EglDepthSize, 16,
                12326, 8,//EGL10.EglStencilSize, 8,
                12352, 4,// renderable type, OpenGL ES 2.0
                12338, 0,// sample buffers
                12337, useFakeSampling ? 1 : 0,// samples
                12344 //EGL10.EglNone
            };

            var num_config = new int[1];
            var configs = new EGLConfig[1];
            // Asks for at most one matching config; num_config receives the match count, and the
            // method returns the first match or null when there is none.
            egl.EglChooseConfig(display, configSpec, configs, 1, num_config);

            return num_config[0] <= 0 ? null : configs[0];
        }

        public EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display)
        {
            var config = TryGetConfig(egl, display, true);
            if (config != null)
            {
                return config;// fake sampling worked
            }

            config = TryGetConfig(egl, display, false);
            if (config != null)
            {
                return config;// regular config worked
            }

            // Reached only when neither request finds a config.
            throw new Exception("Unable to find appropriate render target config");
        }
    }
}
