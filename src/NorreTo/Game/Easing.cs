namespace NorreTo.Game
{
    public enum EasingMode
    {
        None,

        EaseOut,

        EaseIn,

        EaseInOut,

        EaseOutIn
    }

    public interface IEasingFunction
    {
        float Ease(float normalizedTime);

        EasingMode EasingMode { get; set; }
    }
}
