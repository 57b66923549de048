
/*
 * Serves as a base for content placed inside a popover: it finds the nearest PopoverControlBase
 * ancestor by walking up the Parent chain, copies its own Enabled value onto it and can close it.
 */
namespace NorreTo.Game.Controls
{
    public class PopoverContentBase : Control
    {
        public PopoverContentBase() 
        {
            HitTestVisible = true;
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                
                var parent = FindPopoverControl();
                if (parent != null)
                    parent.Enabled = value;
            }
        }

        public void ClosePopover()
        {
            var parent = FindPopoverControl();
            if (parent != null)
                parent.Close();
        }

        PopoverControlBase FindPopoverControl()
        {
            PopoverControlBase popover = null;
            var parent = this as Control;
            // Returns null when no ancestor is a popover; setting Enabled or calling ClosePopover
            // then affects only this control.
            while (parent.Parent != null)
            {
                parent = parent.Parent;
                if (parent is PopoverControlBase)
                {
                    popover = parent as PopoverControlBase;
                    break;
                }
            }

            return popover; 
        }
    }
}
