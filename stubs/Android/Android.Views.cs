// Stand-in for Android.Views, Android.Widget and Android.Text (Xamarin.Android): the activity's Window and its
// decor View (plain values), and the EditText of the text-input dialog.
namespace Android.Views
{
    public enum LayoutInDisplayCutoutMode
    {
        ShortEdges = 1,
    }

    [System.Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000,
    }

    public enum StatusBarVisibility
    {
    }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }

        /// <summary>
        /// Always null here, unlike Android, where an attached view reports its insets.
        /// </summary>
        public WindowInsets RootWindowInsets => null;

        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener) { }

        public interface IOnApplyWindowInsetsListener
        {
            WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
        }
    }

    public sealed class Window
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView { get; } = new View();
    }

    public sealed class WindowManagerLayoutParams
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public sealed class WindowInsets
    {
        public DisplayCutout DisplayCutout => null;
    }

    public sealed class DisplayCutout
    {
        public int SafeInsetLeft { get; }
        public int SafeInsetTop { get; }
        public int SafeInsetRight { get; }
        public int SafeInsetBottom { get; }
    }
}

namespace Android.Widget
{
    public class EditText : Views.View
    {
        public EditText(Content.Context context) { }

        public string Text { get; set; }

        public Text.InputTypes InputType { get; set; }

        public void SetSelection(int index) { }

        /// <summary>
        /// Ignores the filters here, so Text takes any length; Android cuts input at a length
        /// filter's maximum.
        /// </summary>
        public void SetFilters(Text.IInputFilter[] filters) { }
    }
}

namespace Android.Text
{
    public interface IInputFilter
    {
    }

    public sealed class InputFilterLengthFilter : IInputFilter
    {
        public InputFilterLengthFilter(int max) { }
    }

    [System.Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationWebEmailAddress = 0xd0,
        TextVariationPersonName = 0x60,
    }
}
