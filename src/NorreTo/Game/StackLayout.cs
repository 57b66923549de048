using System.Collections.Generic;

namespace NorreTo.Game
{
    /// <summary>
    /// Stacks its children vertically, each with its margin, aligned horizontally by the child's origin.
    /// </summary>
    public class StackLayout : Control
    {
        private readonly Control _owner;
        private readonly Dictionary<Control, Thickness> _margins = new Dictionary<Control, Thickness>();

        /// <summary>
        /// Initializes a layout whose owner is laid out again when children are added.
        /// </summary>
        public StackLayout(Control owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Gets or sets whether the height fits the stacked children.
        /// </summary>
        public bool AutoSize { get; set; }

        public new IList<Control> Children
        {
            get { return base.Children; }
        }

        public override void AddChild(Control control)
        {
            AddChild(control, Thickness.None);
        }

        public void AddChild(Control control, Thickness margin)
        {
            _margins[control] = margin;
            base.AddChild(control);
            _owner?.InvalidateLayout();
        }

        public override void Arrange()
        {
            base.Arrange();
            float y = 0;
            foreach (var child in Children)
            {
                if (!child.Visible)
                    continue;
                Thickness margin;
                _margins.TryGetValue(child, out margin);
                y += margin.Top;
                child.Position = new Microsoft.Xna.Framework.Vector2(Size.Width * child.Origin.X + margin.Left - margin.Right, y + child.Size.Height * child.Origin.Y);
                y += child.Size.Height + margin.Bottom;
            }
            if (AutoSize)
                Size = new Size(Size.Width, (int)System.Math.Ceiling(y));
        }
    }
}
