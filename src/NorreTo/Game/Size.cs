using System;

namespace NorreTo.Game
{
    [Serializable]
    public struct Size
    {
        public static readonly Size PNG = new Size(512, 512);

        public static readonly Size JPEG = new Size(512, 512);

        public int Width;

        public int Height;

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
