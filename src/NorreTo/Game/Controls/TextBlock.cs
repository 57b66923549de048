using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Color = Microsoft.Xna.Framework.Color;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a control that displays text.
    /// </summary>
    public sealed class TextBlock : Control
    {
       
        private FontAsset _font;
        private string _text;
        private TextDrawInfo[] _lineDrawInfos;
        private float _lineSpacing = 1;
        private Thickness _padding = Thickness.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBlock"/> class.
        /// </summary>
        public TextBlock()
        {
        }

        /// <summary>
        /// Gets or sets the font used to display the text.
        /// </summary>
        public FontAsset Font
        {
            get
            {
                return _font;
            }

            set
            {
                // The fonts are compared by reference, and assigning the same font skips relayout.
                if (value == _font)
                {
                    return;
                }

                _font = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Gets or sets the string to display.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                if (value == _text)
                {
                    return;
                }

                // Assigning the same string skips relayout. Any other value, null included,
                // triggers it.
                _text = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Gets or sets the origin for text display inside the control.
        /// </summary>
        public Origin TextOrigin { get; set; }

        /// <summary>
        /// Gets or sets a multiplier value used to adjust the distance between lines.
        /// </summary>
        /// <value>
        /// The distance between multiple two lines.
        /// The default is 1.0f.
        /// </value>
        public float LineSpacing
        {
            get
            {
                return _lineSpacing;
            }
            set
            {
                _lineSpacing = value;
                InvalidateLayout();
            }
        }
        
        /// <summary>
        /// Gets or sets the padding inside the control.
        /// </summary>
        public Thickness Padding
        {
            get
            {
                return _padding;
            }

            set             
            {
                _padding = value;
                InvalidateLayout();
            }

        }

        /// <summary>
        /// Gets or sets how to break lines of the text.
        /// </summary>
        public LineBreakMode LineBreakMode { get; set; }

        protected internal override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // The wrap width is derived from Width, so any size change has to rewrap the text.
            InvalidateLayout();
        }
        
        /// <summary>
        /// Wraps only at spaces and newlines, and never splits a word, so a word wider than
        /// lineWidth overflows its line. Runs of spaces collapse to one, and '\r' is dropped so
        /// "\r\n" counts as a single break. With a null font the result is an empty array.
        /// </summary>
        private static TextDrawInfo[] GetWhitespaceBreakLineDrawInfos(string text, FontAsset font, int lineWidth)
        {
            List<TextDrawInfo> lineDrawInfos = new List<TextDrawInfo>();
            if (font != null)
            {
                StringBuilder builder = new StringBuilder();
                StringBuilder word = new StringBuilder();
                Vector2 builderSize = Vector2.Zero;

                Vector2 spaceSize = font.MeasureString(" ");

                // Enumerate each character plus an extra space to end inner loops.
                for (int i = 0; i <= text.Length; i++)
                {
                    char ch = (i < text.Length) ? text[i] : ' ';

                    if (ch == ' ' || ch == '\n')
                    {
                        // Print the current word.
                        if (word.Length > 0)
                        {
                            Vector2 wordSize = font.MeasureString(word);

                            // Check if the builder will fit one more word.
                            float spaceWidth = builder.Length == 0 ? 0 : spaceSize.X;
                            // The separating space counts only when the line already holds a word.
                            // Example: builder 60 wide, space 5, word 40, lineWidth 100 gives 105
                            // > 100, so the word starts a new line.
                            if (builderSize.X + spaceWidth + wordSize.X <= lineWidth)
                            {
                                if (builder.Length > 0)
                                {
                                    builder.Append(' ');
                                }

                                builder.Append(word);
                                // A line's height is that of its tallest word.
                                builderSize = new Vector2(builderSize.X + spaceWidth + wordSize.X,
                                    Math.Max(builderSize.Y, wordSize.Y));
                            }
                            else
                            {
                                // Flush the builder and move the word to the next line.
                                lineDrawInfos.Add(new TextDrawInfo(font) { Text = builder.ToString() });
                                builder.Length = 0;
                                builder.Append(word);
                                builderSize = wordSize;
                            }

                            word.Length = 0;
                        }

                        // Handle forced end lines.
                        if (ch == '\n')
                        {
                            // A blank line between consecutive newlines is stored as a single
                            // space rather than an empty string.
                            if (builder.Length == 0)
                            {
                                builder.Append(' ');
                            }

                            lineDrawInfos.Add(new TextDrawInfo(font) { Text = builder.ToString() });
                            builder.Length = 0;
                            builderSize = Vector2.Zero;
                        }
                    }
                    else if (ch != '\r')
                    {
                        // Add to the current word.
                        word.Append(ch);
                    }
                }

                // Flush the last line.
                if (builder.Length > 0)
                {
                    // A trailing newline leaves the builder empty, so "a\n" yields one line, not
                    // two.
                    lineDrawInfos.Add(new TextDrawInfo(font) { Text = builder.ToString() });
                }
            }

            return lineDrawInfos.ToArray();
        }

        /// <summary>
        /// Breaks between any two code points, and the fit test sums single-character widths.
        /// Unlike whitespace mode, every '\n' emits a line, empty lines included. Text ending in
        /// '\n' gets no extra empty line.
        /// </summary>
        private static TextDrawInfo[] GetAnyBreakLineDrawInfos(string text, FontAsset font, int lineWidth)
        {
            List<TextDrawInfo> lineDrawInfos = new List<TextDrawInfo>();
            if (font != null)
            {
                StringBuilder builder = new StringBuilder();
                float builderSizeX = 0f;
                // Iterating by code point keeps a surrogate pair together, so it is measured as
                // one unit and never split across lines.
                foreach (int unicodeCodePoint in text.GetUnicodeCodePoints())
                {
                    string character = unicodeCodePoint.GetUtf8String();
                    if (character == "\n")
                    {
                        lineDrawInfos.Add(new TextDrawInfo(font) { Text = builder.ToString() });
                        builder.Clear();
                        builderSizeX = 0f;
                    }
                    else if (character == "\r")
                    {
                        // Ignore.
                    }
                    else
                    {
                        float sizeX = font.MeasureString(character).X;
                        if (builderSizeX + sizeX > lineWidth)
                        {
                            // Break the line and append to a new line.
                            lineDrawInfos.Add(new TextDrawInfo(font) { Text = builder.ToString() });
                            builder.Clear();
                            builder.Append(character);
                            builderSizeX = sizeX;
                        }
                        else
                        {
                            // Append to the same line.
                            builderSizeX += sizeX;
                            builder.Append(character);
                        }
                    }
                }

                // Flush the last line.
                if (builder.Length > 0)
                {
                    lineDrawInfos.Add(new TextDrawInfo(font) { Text = builder.ToString() });
                    builder.Clear();
                }
            }

            return lineDrawInfos.ToArray();
        }

        /// <summary>
        /// Measures the control's desired size.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            // Partition to lines that fit the width.
            if (string.IsNullOrEmpty(_text))
            {
                // Empty or null text means no lines and a height of zero, and Draw returns early
                // on the null array. Width is left as it was.
                _lineDrawInfos = null;
                this.Size = new Size(this.Size.Width, 0);
            }
            else
            {
                TextDrawInfo[] lineDrawInfos;
                if (this.LineBreakMode == LineBreakMode.Any)
                {
                    // The wrap width is the inner width, truncated to an int. For example, a Width
                    // of 101 with 10 horizontal padding gives 91.
                    lineDrawInfos = GetAnyBreakLineDrawInfos(_text, _font, (int)(this.Size.Width - Padding.Horizontal));
                }
                else
                {
                    lineDrawInfos = GetWhitespaceBreakLineDrawInfos(_text, _font, (int)(this.Size.Width - Padding.Horizontal));
                }

                _lineDrawInfos= lineDrawInfos;

                // Calculate the new control height.
                float lineSpacing = _lineSpacing;
                float totalHeight = 0f;
                foreach (var lineDrawInfo in lineDrawInfos)
                {
                    // Each line contributes its measured height multiplied by LineSpacing.
                    totalHeight += lineDrawInfo.Measure.Y * lineSpacing;
                }

                // Adding 0.5 before truncating rounds to nearest. Two lines of 18 at spacing 1.3
                // give 46.8, and adding padding 10 gives (int)57.3 = 57. Only the height is set
                // here.
                this.Size = new Size(this.Size.Width, (int)(totalHeight + 0.5 + _padding.Vertical));
            }
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="gameTime">The game time information.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // This is null until Measure has run with non-empty text.
            if (_lineDrawInfos == null)
            {
                return;
            }

            // Draw the partitioned lines.
            float lineSpacing = _lineSpacing;

            var lineDrawInfos = _lineDrawInfos;
            Size controlSize = this.Size;
            Origin textOrigin = TextOrigin;

            // Calculate the total height for origin offset.
            float totalHeight = 0f;
            // totalHeight is the text height without padding, and it is used below to place the
            // block vertically.
            foreach (var lineDrawInfo in lineDrawInfos)
            {
                totalHeight += lineDrawInfo.Measure.Y * lineSpacing;
            }

            // Only horizontal origin affects the line partitioning.
            Origin lineTextOrigin = new Origin(textOrigin.X, 0);

            // Draw the shadow if it exists.
            if (ShadowColor != Color.Transparent)
            {
                // The vertical start is Padding.Top + TextOrigin.Y * (inner height - text height).
                // With an inner height of 100, text of 60 and Y of 0.5, the block starts 20 below
                // the top padding. The shadow uses the same layout shifted 2 pixels right and
                // down, and is drawn first so the text covers it.
                Rectangle lineBounds = new Rectangle((int)Padding.Left + 2, (int)(Padding.Top + textOrigin.Y * (controlSize.Height - Padding.Vertical - totalHeight)) + 2, (int)(controlSize.Width - Padding.Horizontal), (int)totalHeight);
                foreach (var lineDrawInfo in lineDrawInfos)
                {
                    // Heights are truncated per line, so with fractional line heights the last
                    // line can end a little above totalHeight.
                    lineBounds.Height = (int)(lineSpacing * lineDrawInfo.Measure.Y);
                    context.DrawText(lineDrawInfo, lineBounds, ShadowColor, lineTextOrigin);
                    lineBounds.Y += lineBounds.Height;
                }
            }

            // Draw the foreground text.
            {
                Rectangle lineBounds = new Rectangle((int)Padding.Left, (int)(Padding.Top + textOrigin.Y * (controlSize.Height - Padding.Vertical - totalHeight)), (int)(controlSize.Width - Padding.Horizontal), (int)totalHeight);
                foreach (var lineDrawInfo in lineDrawInfos)
                {
                    lineBounds.Height = (int)(lineSpacing * lineDrawInfo.Measure.Y);
                    context.DrawText(lineDrawInfo, lineBounds, ForegroundColor, lineTextOrigin);
                    lineBounds.Y += lineBounds.Height;
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the text shadow.
        /// </summary>
        /// <value>
        /// The shadow color to be applied.
        /// The default value is <see cref="Color.Transparent" />.
        /// </value>
        public Color ShadowColor { get; set; }
    }
}
