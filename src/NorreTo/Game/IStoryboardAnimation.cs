/*
 * Tick timing of a storyboard animation (start, end, length) and its easing function.
 */
namespace NorreTo.Game
{
    internal interface IStoryboardAnimation
    {
        ulong StartTick { get; set; }

        ulong EndTick { get; set; }

        uint NumberTicks { get; set; }

        EasingFunctionBase EasingFunction { get; set; }
    }
}
