/*
 * A numeric entry pad that builds a digit string of up to MaxLength characters from its on-screen
 * buttons, the physical keyboard and the clipboard, and exposes it as text, as a ulong and as an
 * int. Typing, deleting and clearing change the _stringValue buffer and then go through
 * OnTextChanged, which reparses the buffer and raises TextChanged. Paste goes through SetValue
 * instead. Load must run before Measure, Arrange or ApplyThemeMode, because they use the buttons
 * it creates, and Arrange caches the center that GridPosition reads. ShowAsync makes the pad the
 * scene's modal control and returns a task that Hide completes, whether it is called directly or
 * by a press outside the pad.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Text;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class NumberKeypad : Control
    {
        /// <summary>
        /// Raised with the new digit string after every edit, including a clear, when the string is
        /// empty.
        /// </summary>
        public event EventHandler<string> TextChanged;

        /// <summary>
        /// Indexed by digit, so slot n holds the button labelled n; the slots are filled in Load.
        /// </summary>
        private TextButton[] _keypadButtons;
        private RoundButton _pasteButton;
        private ImageButton _deleteButton;

        /// <summary>
        /// The editable digit buffer; StringValue, LongValue and Value are snapshots recomputed
        /// from it.
        /// </summary>
        private StringBuilder _stringValue;
        /// <summary>
        /// Caps the digits that can be typed or pasted and the length of the text SetValue keeps;
        /// with the default of 4 the largest entry is 9999.
        /// </summary>
        public int MaxLength = 4;

        public int Value { get; private set; }
        public ulong LongValue { get; private set; }
        public string StringValue { get; private set; }

        /// <summary>
        /// Completion source for the task ShowAsync returns; Hide sets it back to null.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        public NumberKeypad()
        {
            _keypadButtons = new TextButton[10];
            _stringValue = new StringBuilder();
            HitTestVisible = true;
            BackgroundColor = Theme.ControlBackgroundColor;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _pasteButton = new RoundButton
            {
                Origin = Origin.Center,
                Image = Theme.PasteIconTexture,
                BorderWidth = 1f,
                TappedAction = PasteButton_Tapped
            };
            AddChild(_pasteButton);

            // Each button captures its own digit char, so its tap handler knows which digit to
            // enter without inspecting the sender.
            _keypadButtons[0] = CreateKeypadButton('0');
            AddChild(_keypadButtons[0]);
            _keypadButtons[1] = CreateKeypadButton('1');
            AddChild(_keypadButtons[1]);
            _keypadButtons[2] = CreateKeypadButton('2');
            AddChild(_keypadButtons[2]);
            _keypadButtons[3] = CreateKeypadButton('3');
            AddChild(_keypadButtons[3]);
            _keypadButtons[4] = CreateKeypadButton('4');
            AddChild(_keypadButtons[4]);
            _keypadButtons[5] = CreateKeypadButton('5');
            AddChild(_keypadButtons[5]);
            _keypadButtons[6] = CreateKeypadButton('6');
            AddChild(_keypadButtons[6]);
            _keypadButtons[7] = CreateKeypadButton('7');
            AddChild(_keypadButtons[7]);
            _keypadButtons[8] = CreateKeypadButton('8');
            AddChild(_keypadButtons[8]);
            _keypadButtons[9] = CreateKeypadButton('9');
            AddChild(_keypadButtons[9]);

            _deleteButton = new ImageButton
            {
                Origin = Origin.Center,
                Image = Theme.DeleteButtonTexture,
                TappedAction = DeleteButton_Tapped,
                LongPressedAction = DeleteButton_LongPressed
            };
            AddChild(_deleteButton);
        }

        private TextButton CreateKeypadButton(char value)
        {
            return new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = value.ToString(),
                BorderWidth = 1f,
                TappedAction = () => KeypadButton_Tapped(value)
            };
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Enabled)
            {
                // Keys are polled only while the pad is enabled, so a hidden pad ignores typing.
                Keyboard.Update(gameTime);

                // Only the first matching branch runs each frame, so if several keys go down in
                // the same update, only one of them is acted on.
                if (Keyboard.WasKeyPressed(Keys.D0) || Keyboard.WasKeyPressed(Keys.NumPad0))
                    KeypadButton_Tapped('0');
                else if (Keyboard.WasKeyPressed(Keys.D1) || Keyboard.WasKeyPressed(Keys.NumPad1))
                    KeypadButton_Tapped('1');
                else if (Keyboard.WasKeyPressed(Keys.D2) || Keyboard.WasKeyPressed(Keys.NumPad2))
                    KeypadButton_Tapped('2');
                else if (Keyboard.WasKeyPressed(Keys.D3) || Keyboard.WasKeyPressed(Keys.NumPad3))
                    KeypadButton_Tapped('3');
                else if (Keyboard.WasKeyPressed(Keys.D4) || Keyboard.WasKeyPressed(Keys.NumPad4))
                    KeypadButton_Tapped('4');
                else if (Keyboard.WasKeyPressed(Keys.D5) || Keyboard.WasKeyPressed(Keys.NumPad5))
                    KeypadButton_Tapped('5');
                else if (Keyboard.WasKeyPressed(Keys.D6) || Keyboard.WasKeyPressed(Keys.NumPad6))
                    KeypadButton_Tapped('6');
                else if (Keyboard.WasKeyPressed(Keys.D7) || Keyboard.WasKeyPressed(Keys.NumPad7))
                    KeypadButton_Tapped('7');
                else if (Keyboard.WasKeyPressed(Keys.D8) || Keyboard.WasKeyPressed(Keys.NumPad8))
                    KeypadButton_Tapped('8');
                else if (Keyboard.WasKeyPressed(Keys.D9) || Keyboard.WasKeyPressed(Keys.NumPad9))
                    KeypadButton_Tapped('9');
                else if (Keyboard.WasKeyPressed(Keys.Back) || Keyboard.WasKeyPressed(Keys.Delete))
                    DeleteButton_Tapped();
                else if (Keyboard.WasKeyPressed(Keys.V) &&
                    (Keyboard.IsKeyDown(Keys.LeftWindows) ||
                     Keyboard.IsKeyDown(Keys.RightWindows) ||
                     Keyboard.IsKeyDown(Keys.LeftControl) ||
                     Keyboard.IsKeyDown(Keys.RightControl)))
                    PasteButton_Tapped();
                else if (Keyboard.WasKeyPressed(Keys.Escape))
                    Clear();
            }
        }

        public override void Measure()
        {
            base.Measure();

            // All twelve buttons (ten digits, delete and paste) get the same 80x60 size.
            foreach (var control in _keypadButtons)
                control.Size = new Size(80, 60);

            _deleteButton.Size = new Size(80, 60);
            _pasteButton.Size = new Size(80, 60);
        }

        public override void Arrange()
        {
            base.Arrange();

            // GridPosition reads this cached center, so button positions are valid only after
            // Arrange.
            _center = RenderBounds.Center.ToVector2();

            // Phone-style layout: 1 to 9 fill rows 0 to 2, 0 sits in the middle of row 3, paste is
            // to its left and delete to its right.
            _keypadButtons[0].Position = GridPosition(1, 3);
            _keypadButtons[1].Position = GridPosition(0, 0);
            _keypadButtons[2].Position = GridPosition(1, 0);
            _keypadButtons[3].Position = GridPosition(2, 0);

            _keypadButtons[4].Position = GridPosition(0, 1);
            _keypadButtons[5].Position = GridPosition(1, 1);
            _keypadButtons[6].Position = GridPosition(2, 1);

            _keypadButtons[7].Position = GridPosition(0, 2);
            _keypadButtons[8].Position = GridPosition(1, 2);
            _keypadButtons[9].Position = GridPosition(2, 2);

            _deleteButton.Position = GridPosition(2, 3);
            _pasteButton.Position = GridPosition(0, 3);
        }

        private Vector2 _center;
        private Vector2 GridPosition(int column, int row)
        {
            // Columns are 100 apart around the middle column and rows are 80 apart starting 50
            // from the top; for example, column 2, row 3 with a center X of 200 gives (300, 290).
            return new Vector2(_center.X + 100 * (column - 1), 50 + 80 * row);
        }

        internal void ApplyThemeMode()
        {
            foreach (var control in _keypadButtons)
                control.ForegroundColor = Theme.AccentColor2;

            _deleteButton.ForegroundColor = Theme.ImageTintColor;
            _pasteButton.ForegroundColor = Theme.AccentColor2;

            // A fully transparent background stays transparent; only an opaque one is refreshed to
            // the theme color.
            if (BackgroundColor.A != 0)
                BackgroundColor = Theme.ControlBackgroundColor;
        }

        private void KeypadButton_Tapped(char value)
        {
            // Digits past MaxLength are dropped without raising TextChanged.
            if (_stringValue.Length < MaxLength)
            {
                // A lone zero is replaced instead of extended, so typing 0 then 5 gives "5", not
                // "05", while 0 on its own can still be entered.
                if (_stringValue.Length == 1 && _stringValue[0] == '0')
                    _stringValue[0] = value;
                else _stringValue.Append(value);
                OnTextChanged();
            }
        }

        private void DeleteButton_Tapped()
        {
            if (_stringValue.Length > 0)
            {
                // Shortening the length drops the last digit, so "123" becomes "12".
                _stringValue.Length -= 1;
                OnTextChanged();
            }
        }

        private void DeleteButton_LongPressed()
        {
            Clear();
        }

        /// <summary>
        /// Keeps only the ASCII digits from the clipboard text, in order, up to MaxLength of them;
        /// "a1-2 3 45" with a limit of 4 gives "1234".
        /// </summary>
        private async void PasteButton_Tapped()
        {
            var text = await ClipboardService.GetTextAsync();
            if (!string.IsNullOrEmpty(text))
            {
                var sb = new StringBuilder();

                foreach (var codepoint in text.GetUnicodeCodePoints())
                {
                    // The limit is checked before each code point, so nothing after the
                    // MaxLength-th digit is examined.
                    if (sb.Length >= MaxLength)
                        break;

                    if (codepoint >= '0' && codepoint <= '9')
                        sb.Append((char)codepoint);
                }

                // Clipboard text with no digits leaves the current entry untouched.
                if (sb.Length > 0 && ulong.TryParse(sb.ToString(), out ulong value))
                    this.SetValue(value);
            }
        }

        private void OnTextChanged()
        {
            // An empty buffer maps straight to zero values, because ulong.Parse would throw on an
            // empty string.
            if (_stringValue.Length == 0)
            {
                var value = string.Empty;
                StringValue = value;
                LongValue = 0UL;
                Value = 0;
                TextChanged?.Invoke(this, value);
            }
            else
            {
                var value = _stringValue.ToString();
                StringValue = value;
                // The buffer only ever holds '0' to '9', so this invariant-culture parse sees
                // plain digits.
                LongValue = ulong.Parse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                // Value is the same number narrowed to int; with the default four-digit limit it
                // always fits.
                Value = (int)LongValue;
                TextChanged?.Invoke(this, value);
            }
        }

        public Task ShowAsync()
        {
            // The theme is reapplied on every show, so a theme mode change made since the last
            // show takes effect.
            this.ApplyThemeMode();

            Visible = true;
            Enabled = true;
            Scene.SetModalControl(this, false);

            // Each show starts from an empty entry, and listeners get TextChanged with an empty
            // string.
            this.Clear();

            // A fresh source is created for each show, so the returned task stays pending until
            // Hide.
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        public void Hide()
        {
            Visible = false;
            Enabled = false;
            Scene.ModalControl = null;

            // The field is cleared before completing, so a second Hide finds null and does not
            // call SetResult again on a task that is already completed.
            var tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(true);
        }

        public void Clear()
        {
            _stringValue.Clear();
            OnTextChanged();
        }

        public void SetValue(ulong value)
        {
            // Invariant culture gives plain ASCII digits without grouping separators.
            var str = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // For the text, a number with more digits than MaxLength is cut to its leading digits.
            if (str.Length > MaxLength)
                str = str.Substring(0, MaxLength);

            StringValue = str;
            LongValue = value;
            Value = (int)value;

            // The buffer is rebuilt from the text, so later typing and deleting continue from what
            // is shown.
            _stringValue.Clear();
            _stringValue.Append(StringValue);

            // TextChanged is raised directly rather than through OnTextChanged, so the number is
            // not reparsed from the text.
            TextChanged?.Invoke(this, StringValue);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);
            // A press that no child button took closes the pad if it falls outside it. Inside or
            // outside, the press is marked handled, so controls underneath never receive it while
            // the pad is modal.
            if (!handled && e.State == PointerEventState.Began)
            {
                var touchPoint = e.GetPosition(this);
                if (!RenderBounds.Contains(touchPoint))
                    Hide();
                handled = true;
            }
            return handled;
        }
    }
}
