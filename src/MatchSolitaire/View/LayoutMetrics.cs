/*
 * Holds per-orientation layout numbers: the base class carries the tile sizes and column and stack
 * limits, and each subclass sets its own scene size, title strip and tile top. Current is a
 * settable static that starts as Portrait and points at one of the two shared instances.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    internal abstract class LayoutMetrics
    {
        public static readonly LayoutMetrics LandscapeRight = new LandscapeLayoutMetrics();
        public static readonly LayoutMetrics Portrait = new PortraitLayoutMetrics();
        public static LayoutMetrics Current = Portrait;

        /// <summary>
        /// These are public mutable fields on shared static instances, so a change is seen by every
        /// reader of that instance.
        /// </summary>
        public Size TileSize = new Size(330, 170);
        public int TilesSpacing = 180;
        /// <summary>
        /// Narrow tiles halve the regular height and spacing: 170 to 85, 180 to 90.
        /// </summary>
        public Size NarrowTileSize = new Size(330, 85);
        public int NarrowTilesSpacing = 90;

        public LayoutMetrics()
        {
            MaximumColumnWidth = 80;
            MaximumCardStackSpacing = 0.35f;
        }

        /// <summary>
        /// Only subclass constructors set this.
        /// </summary>
        public Size VirtualSceneSize { get; protected set; }

        public int MaximumColumnWidth { get; }

        public float MaximumCardStackSpacing { get; }

        public abstract bool IsLandscape { get; }

        public abstract Rectangle TitleBounds { get; }

        public abstract int TilesTop { get; }
    }
    
    internal class PortraitLayoutMetrics : LayoutMetrics
    {
        internal PortraitLayoutMetrics()
        {
            VirtualSceneSize = new Size(360, 640);
        }

        public override bool IsLandscape { get { return false; } }

        /// <summary>
        /// The title strip spans the full 360 width, 60 high, starting 10 down.
        /// </summary>
        public override Rectangle TitleBounds { get { return new Rectangle(0, 10, 360, 60); } }

        public override int TilesTop { get { return 10; } }
    }

    internal class LandscapeLayoutMetrics : LayoutMetrics
    {
        internal LandscapeLayoutMetrics()
        {
            VirtualSceneSize = new Size(640, 480);
        }

        public override bool IsLandscape { get { return true; } }

        public override Rectangle TitleBounds { get { return new Rectangle(0, 10, 640, 60); } }

        public override int TilesTop { get { return 0; } }
    }
}
