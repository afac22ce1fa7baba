// Plain stand-in for Android.Views, Android.Widget, Android.Webkit, Android.Text and
// Android.Util of Mono.Android: the native views the renderers build and set, keeping what is
// set on them; touch events as the device reports them.
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }

        public string ContentDescription { get; set; }

        public bool Focusable { get; set; } = true;

        public bool Pressed { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public LayerType LayerType { get; private set; }

        public Android.Graphics.Drawables.Drawable Background { get; private set; }

        public Android.Graphics.Color BackgroundColor { get; private set; }

        public virtual void Draw(Android.Graphics.Canvas canvas)
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void DrawableStateChanged()
        {
        }

        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) => LayerType = layerType;

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => Background = background;

        public virtual void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void InvalidateDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
        }

        public void Invalidate()
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6,
        Pointer2Up = 262,
    }

    /// <summary>A touch: the action and the pointers' ids and positions.</summary>
    public class MotionEvent : Java.Lang.Object
    {
        readonly int[] _ids;
        readonly float[] _x;
        readonly float[] _y;

        public MotionEvent(MotionEventActions action, int actionIndex, int[] ids, float[] x, float[] y)
        {
            Action = action;
            ActionIndex = actionIndex;
            _ids = ids;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        /// <summary>The action without the pointer index bits.</summary>
        public MotionEventActions ActionMasked => (MotionEventActions)((int)Action & 0xff);

        public int ActionIndex { get; }

        public int PointerCount => _ids.Length;

        public int FindPointerIndex(int pointerId) => Array.IndexOf(_ids, pointerId);

        public int GetPointerId(int pointerIndex) => _ids[pointerIndex];

        public float GetX(int pointerIndex) => _x[pointerIndex];

        public float GetY(int pointerIndex) => _y[pointerIndex];
    }
}

namespace Android.Views
{
    /// <summary>Tells taps, double taps and long presses from the touches it is handed: a touch
    /// that goes down and up within the tap time on the same spot is a tap, a second tap soon after
    /// a double tap; a touch held past the long-press time a long press.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        const long TapMilliseconds = 300;
        const long LongPressMilliseconds = 500;
        const float Slop = 8;

        readonly IOnGestureListener _listener;
        MotionEvent _down;
        long _downTime;
        long _lastTapTime = long.MinValue;

        public GestureDetector(IOnGestureListener listener)
        {
            _listener = listener;
        }

        public interface IOnGestureListener
        {
            void OnLongPress(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnSingleTapConfirmed(MotionEvent e);

            bool OnDoubleTap(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;

            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            var now = Environment.TickCount64;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    _down = e;
                    _downTime = now;
                    return false;
                case MotionEventActions.Up:
                    if (_down == null) return false;
                    var down = _down;
                    _down = null;
                    if (Math.Abs(e.GetX(e.ActionIndex) - down.GetX(down.ActionIndex)) > Slop || Math.Abs(e.GetY(e.ActionIndex) - down.GetY(down.ActionIndex)) > Slop)
                        return false;
                    // The long press is reported only when the finger lifts; Android's
                    // GestureDetector reports it while the finger is still down.
                    if (now - _downTime >= LongPressMilliseconds)
                    {
                        _listener.OnLongPress(down);
                        return true;
                    }
                    if (now - _downTime > TapMilliseconds) return false;
                    var doubleTap = _listener as IOnDoubleTapListener;
                    if (doubleTap == null) return false;
                    if (now - _lastTapTime <= TapMilliseconds)
                    {
                        _lastTapTime = long.MinValue;
                        // Handed the second tap's up event, where Android hands OnDoubleTap the
                        // first tap's down event.
                        return doubleTap.OnDoubleTap(e);
                    }
                    _lastTapTime = now;
                    // Confirmed at once on the first up, so a double tap gives a single tap first;
                    // Android waits out the double-tap time before confirming.
                    return doubleTap.OnSingleTapConfirmed(e);
                default:
                    if (e.ActionMasked != MotionEventActions.Move) _down = null;
                    return false;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction
    {
        Go = 2,
        Next = 5,
        Done = 6,
        FlagNoExtractUi = 0x10000000,
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>Pixels per device-independent unit (1 on a 160 dpi screen).</summary>
        public float Density { get; set; } = 1;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationVisiblePassword = 0x90,
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text { get; set; }

        public float TextSize { get; set; }

        public Android.Views.GravityFlags Gravity { get; set; }

        public Android.Graphics.Typeface Typeface { get; set; }

        public Android.Text.InputTypes InputType { get; set; }

        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public Android.Graphics.Color TextColor { get; private set; }

        public Android.Graphics.Color HintTextColor { get; private set; }

        public bool AllCaps { get; private set; }

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

        public void SetHintTextColor(Android.Graphics.Color color) => HintTextColor = color;

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

        /// <summary>
        /// The unit is ignored and the size kept as given, where Android converts it to pixels.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;

        public void SetWidth(int pixels) => Width = pixels;

        public void SetHeight(int pixels) => Height = pixels;
    }

    public class Button : TextView
    {
        public Button(Android.Content.Context context) : base(context)
        {
        }

        public event EventHandler Click;
    }

    public class EditText : TextView
    {
        public EditText(Android.Content.Context context) : base(context)
        {
        }
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Android.Content.Context context) : base(context)
        {
        }
    }
}

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
        Normal = 0,
        CacheElseNetwork = 1,
        NoCache = 2,
        CacheOnly = 3,
    }

    public class WebSettings : Java.Lang.Object
    {
        public int MinimumFontSize { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool AppCacheEnabled { get; private set; }
        public string AppCachePath { get; private set; }

        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;

        public void SetAppCachePath(string appCachePath) => AppCachePath = appCachePath;
    }

    public class WebView : Android.Views.View
    {
        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
    }
}
