/*
 * Base for FlipView pages; FlipView calls these empty virtual hooks when the page becomes or stops
 * being current.
 */
namespace NorreTo.Game.Controls
{
    public class FlipViewItem : Control
    {
        public FlipViewItem()
        {
            HitTestVisible = true;
        }

        public virtual void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {

        }
        public virtual void OnNavigatedFrom()
        {

        }
    }
}
