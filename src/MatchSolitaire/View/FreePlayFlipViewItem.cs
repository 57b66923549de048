/*
 * Builds the free-play setup page inside a flip view, with rows of buttons for match size, suit
 * count, number of matches and open or closed deal, plus a play button and a hidden number keypad.
 * Load creates the controls and copies the saved choices from Settings into private selection
 * fields. Each button tap rewrites one of those fields and calls UpdateState, which restyles every
 * row and re-enables play. Measure sizes the controls and Arrange positions them for portrait or
 * landscape. Only a play tap writes the selections back to Settings, with the suit count capped,
 * and starts the game with any number typed on the keypad, which a long press on play opens.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Model;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class FreePlayFlipViewItem : FlipViewItem
    {
        TextButton _startButton;
        Scale9Image _matchBackground;
        Scale9Image _suitsBackground;
        Scale9Image _setsBackground;
        Scale9Image _gameBackground;
        Label _matchLabel;
        Label _suitsLabel;
        Label _setsLabel;
        Label _gameLabel;
        ImageButton _match2Button;
        ImageButton _match3Button;
        ImageButton _match4Button;
        TextButton _sets1Button;
        TextButton _sets2Button;
        TextButton _sets3Button;
        ImageButton _suits1Button;
        ImageButton _suits2Button;
        ImageButton _suits3Button;
        ImageButton _suits4Button;
        ImageButton _gameTypeBlindButton;
        ImageButton _gameTypeOpenButton;
        /// <summary>
        /// Hidden and disabled until a long press on the play button shows it; its Value is passed
        /// to the game when play is tapped.
        /// </summary>
        NumberKeypad _numberKeypad;
        /// <summary>
        /// Height of each section's nine-slice background. Arrange steps between sections by a
        /// separate 112-pixel margin, so the sections do not touch.
        /// </summary>
        const int BackgroundHeight = 110;
        const int ControlWidth = 320;

        /// <summary>
        /// Advanced every frame in Update; nothing else in this class reads it.
        /// </summary>
        GameTimer _gameTimer;
        /// <summary>
        /// Pending choices. Load fills them from Settings and only StartButton_Tapped writes them
        /// back, so leaving the page without playing keeps the saved values.
        /// </summary>
        MatchType _selectedMatchType;
        SuitType _selectedSuitType;
        DeckType _selectedDeckType;
        GameType _selectedGameType;

        public FreePlayFlipViewItem()
        {
        }

        /// <summary>
        /// Shortcut to the shared theme singleton; each use re-reads it, so later colour lookups
        /// see the theme's current values.
        /// </summary>
        ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Creates each control in draw order, so later children sit above earlier ones. Every tap
        /// action only records a choice and defers all restyling to UpdateState.
        /// </summary>
        public override void Load()
        {
            base.Load();

            _matchBackground = new Scale9Image { Source = Theme.SectionTopTexture, Origin = Origin.Center };
            AddChild(_matchBackground);
            _matchLabel = new Label { Font = Theme.NormalFont, Origin = Origin.BottomCenter, TextOrigin = Origin.TopCenter };
            AddChild(_matchLabel);

            _match2Button = new ImageButton
            {
                Image = Theme.Match2Texture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    MatchSelectionChanged(MatchType.Match2);
                },
            };
            AddChild(_match2Button);
            _match3Button = new ImageButton
            {
                Image = Theme.Match3Texture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    MatchSelectionChanged(MatchType.Match3);
                },
            };
            AddChild(_match3Button);
            _match4Button = new ImageButton
            {
                Image = Theme.Match4Texture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    MatchSelectionChanged(MatchType.Match4);
                },
            };
            AddChild(_match4Button);

            _suitsBackground = new Scale9Image { Source = Theme.SectionMiddleTexture, Origin = Origin.Center, ForegroundColor = Theme.ControlBackgroundColor };
            AddChild(_suitsBackground);
            _suitsLabel = new Label { Font = Theme.NormalFont, Origin = Origin.BottomCenter, TextOrigin = Origin.TopCenter };
            AddChild(_suitsLabel);
            _suits1Button = new ImageButton
            {
                Image = Theme.SuitDiamondsTexture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    SuitSelectionChanged(SuitType.OneSuit);
                },
            };
            AddChild(_suits1Button);
            _suits2Button = new ImageButton
            {
                Image = Theme.SuitSpadesTexture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    SuitSelectionChanged(SuitType.TwoSuits);
                },
            };
            AddChild(_suits2Button);
            _suits3Button = new ImageButton
            {
                Image = Theme.SuitHeartsTexture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    SuitSelectionChanged(SuitType.ThreeSuits);
                },
            };
            AddChild(_suits3Button);
            _suits4Button = new ImageButton
            {
                Image = Theme.SuitClubsTexture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    SuitSelectionChanged(SuitType.FourSuits);
                },
            };
            AddChild(_suits4Button);

            _setsBackground = new Scale9Image { Source = Theme.SectionBottomTexture, Origin = Origin.Center, ForegroundColor = Theme.ControlBackgroundColor };
            AddChild(_setsBackground);
            _setsLabel = new Label { Font = Theme.NormalFont, Origin = Origin.BottomCenter, TextOrigin = Origin.TopCenter };
            AddChild(_setsLabel);

            // The labels 10, 13 and 26 are the same counts UpdateState shows in the sets label for
            // HalfDeck, FullDeck and DoubleDeck.
            _sets1Button = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "10",
                TappedAction = () =>
                {
                    DeckSelectionChanged(DeckType.HalfDeck);
                },
            };
            AddChild(_sets1Button);
            _sets2Button = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "13",
                TappedAction = () =>
                {
                    DeckSelectionChanged(DeckType.FullDeck);
                },
            };
            AddChild(_sets2Button);
            _sets3Button = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "26",
                TappedAction = () =>
                {
                    DeckSelectionChanged(DeckType.DoubleDeck);
                },
            };
            AddChild(_sets3Button);

            _gameBackground = new Scale9Image { Source = Theme.SectionBottomTexture, Origin = Origin.Center };
            // This label's text is fixed here; the other three section labels get their text in
            // UpdateState because it depends on the current selection.
            _gameLabel = new Label { Font = Theme.NormalFont, Origin = Origin.BottomCenter, TextOrigin = Origin.TopCenter, Text = LocalizableString.Localize("GAME") };
            _gameTypeBlindButton = new ImageButton
            {
                Image = Theme.GameTypeBlindTexture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    GameTypeSelectionChanged(GameType.Closed);
                },
            };
            _gameTypeOpenButton = new ImageButton
            {
                Image = Theme.DealOpenTexture,
                Origin = Origin.Center,
                TappedAction = () =>
                {
                    GameTypeSelectionChanged(GameType.Open);
                },
            };


            // MaxLength 7 caps the typed number at seven digits.
            _numberKeypad = new NumberKeypad
            {
                Origin = Origin.BottomCenter,
                Visible = false,
                Enabled = false,
                MaxLength = 7,
            };
            // Lets the play button's caption follow the digits as they are typed, without waiting
            // for the keypad to close.
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;
            AddChild(_numberKeypad);

            // A tap starts a game with the current selections; a long press opens the keypad to
            // enter a number first.
            _startButton = new TextButton
            {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("PLAY"),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = StartButton_Tapped,
                LongPressAction = StartButton_LongPressed,
                AutoDisable = false,
            };
            AddChild(_startButton);

            _gameTimer = new GameTimer();

            // Subscription to a long-lived singleton; Unload removes it, so every Load must be
            // paired with an Unload.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
            // ApplyThemeMode ends in UpdateState, which at this point still sees the default enum
            // values because the selection fields are copied just below; OnNavigatedTo runs
            // UpdateState again with the loaded values.
            ApplyThemeMode();

            _selectedMatchType = Settings.Instance.MatchType;
            _selectedSuitType = Settings.Instance.SuitType;
            _selectedDeckType = Settings.Instance.DeckType;
            _selectedGameType = Settings.Instance.GameType;
        }

        public override void Unload()
        {
            // Detaches before the base unloads, so a later dark-mode change cannot restyle
            // controls of an unloaded page.
            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
            base.Unload();
        }

        /// <summary>
        /// This handler and the three below each store one choice and then restyle everything,
        /// because a match or deck change can enable or disable suit buttons.
        /// </summary>
        void MatchSelectionChanged(MatchType matchType)
        {
            _selectedMatchType = matchType;
            UpdateState();
        }

        void SuitSelectionChanged(SuitType suitType)
        {
            _selectedSuitType = suitType;
            UpdateState();
        }


        void DeckSelectionChanged(DeckType deckType)
        {
            _selectedDeckType = deckType;
            UpdateState();
        }


        void GameTypeSelectionChanged(GameType gameType)
        {
            _selectedGameType = gameType;
            UpdateState();
        }


        /// <summary>
        /// Gives each control its size before Arrange places it. The sizes are fixed pixels that do
        /// not depend on the view size.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            _matchBackground.Size = new Size(ControlWidth, BackgroundHeight);
            _matchLabel.Size = new Size(ControlWidth, 25);
            // Match and suit buttons are 60-pixel squares for their images.
            var size = new Size(60);
            _match2Button.Size = size;
            _match3Button.Size = size;
            _match4Button.Size = size;

            _suitsBackground.Size = new Size(ControlWidth, BackgroundHeight);
            _suitsLabel.Size = new Size(ControlWidth, 25);
            size = new Size(60);
            _suits1Button.Size = size;
            _suits2Button.Size = size;
            _suits3Button.Size = size;
            _suits4Button.Size = size;

            _setsBackground.Size = new Size(ControlWidth, BackgroundHeight);
            _setsLabel.Size = new Size(ControlWidth, 25);
            // Set buttons are 80 by 60, wider to fit two-digit text in the large font.
            size = new Size(80, 60);
            _sets1Button.Size = size;
            _sets2Button.Size = size;
            _sets3Button.Size = size;

            _gameBackground.Size = new Size(ControlWidth, BackgroundHeight);
            _gameLabel.Size = new Size(ControlWidth, 25);
            size = new Size(80, 60);
            _gameTypeBlindButton.Size = size;
            _gameTypeOpenButton.Size = size;

            // The keypad is as wide as the sections and 340 tall. Arrange anchors its bottom just
            // above the play button.
            _numberKeypad.Size = new Size(ControlWidth, 340);
            _startButton.Size = new Size(220, 50);
        }

        /// <summary>
        /// Stacks four sections vertically, each 112 pixels below the previous one, and places
        /// buttons in a 200-pixel-wide band centred on the view. Most controls use Origin.Center,
        /// so the positions given are their centres.
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var viewCenter = bounds.Center.ToVector2();
            int width = 200;
            float stackDistance;
            int areaMargin;
            float bottom;
            var layout = LayoutMetrics.Current;

            // In landscape the first section is fixed at y 30 (then 142, 254 and 366) and the play
            // button is at y 350.
            if (layout.IsLandscape)
            {
                stackDistance = 30;
                areaMargin = 112;
                bottom = 350;
            }
            else
            {
                areaMargin = 112;
                // In portrait the first section starts at half the height left over after three
                // margins. For a height of 800: (800 - 336) / 2 = 232, giving sections at 232,
                // 344, 456 and 568, and play at 740.
                stackDistance = (Size.Height - areaMargin * 3) / 2;
                bottom = Size.Height - 60;
            }

            float height = stackDistance;
            // Column centres: for a view centre x of 240, left1 = 140, left2 = 240 and left3 =
            // 340. The suit row's inner columns are left4 = 206 and left5 = 272, so four suit
            // buttons spread across the same band.
            float left = viewCenter.X - width / 2;
            float left1 = left;
            float left2 = left + width * 0.5f;
            float left3 = left + width;
            float left4 = left + width * 0.33f;
            float left5 = left + width * 0.66f;

            _matchBackground.Position =  new Vector2(viewCenter.X, height);
            // Labels use a bottom-centre origin, so each label's bottom edge sits 18 pixels above
            // the section centre and the buttons sit 20 pixels below it.
            _matchLabel.Position = new Vector2(viewCenter.X, height - 18);
            _match2Button.Position = new Vector2(left1, height + 20);
            _match3Button.Position = new Vector2(left2, height + 20);
            _match4Button.Position = new Vector2(left3, height + 20);

            // Advancing by areaMargin instead of BackgroundHeight leaves a 2-pixel gap between the
            // 110-pixel backgrounds.
            height += areaMargin;
            _suitsBackground.Position = new Vector2(viewCenter.X, height);
            _suitsLabel.Position = new Vector2(viewCenter.X, height - 18);
            _suits1Button.Position = new Vector2(left1, height + 20);
            _suits2Button.Position = new Vector2(left4, height + 20);
            _suits3Button.Position = new Vector2(left5, height + 20);
            _suits4Button.Position = new Vector2(left3, height + 20);

            height += areaMargin;
            _setsBackground.Position = new Vector2(viewCenter.X, height);
            _setsLabel.Position = new Vector2(viewCenter.X, height - 18);
            _sets1Button.Position = new Vector2(left1, height + 20);
            _sets2Button.Position = new Vector2(left2, height + 20);
            _sets3Button.Position = new Vector2(left3, height + 20);

            height += areaMargin;
            _gameBackground.Position = new Vector2(viewCenter.X, height);
            _gameLabel.Position = new Vector2(viewCenter.X, height - 18);
            _gameTypeBlindButton.Position = new Vector2(left1, height + 20);
            _gameTypeOpenButton.Position = new Vector2(left3, height + 20);

            _startButton.Position = new Vector2(viewCenter.X, bottom);
            // Reads the play button's bounds after its position is set on the line above. Because
            // the keypad's origin is bottom-centre, its bottom edge ends 5 pixels above the
            // button.
            _numberKeypad.Position = new Vector2(viewCenter.X, _startButton.Bounds.Top - 5);
        }

        /// <summary>
        /// Refreshes the styling each time the page is shown, which is the first pass that uses the
        /// selections loaded from Settings.
        /// </summary>
        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            UpdateState();

            // Reports the page to analytics under the screen name ClassicScreen.
            AnalyticsManager.Instance.NavigateTo("ClassicScreen");
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
        }

        /// <summary>
        /// The timer is driven from the page's update loop, so it only advances while the flip view
        /// updates this item.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
        }

        /// <summary>
        /// Visual state for a choice button. Disabled and Enabled share a colour and differ only in
        /// the Enabled flag; Selected uses the second accent colour.
        /// </summary>
        enum ButtonStyle
        {
            Disabled,
            Enabled,
            Selected,
        }

        /// <summary>
        /// Sets the colour for the given style, then enables the button unless the style is
        /// Disabled.
        /// </summary>
        void StyleButton(ImageButton button, ButtonStyle style)
        {
            switch (style)
            {
            case ButtonStyle.Disabled:
                button.ForegroundColor = Theme.AccentColor;
                break;
            case ButtonStyle.Enabled:
                button.ForegroundColor = Theme.AccentColor;
                break;
            case ButtonStyle.Selected:
                button.ForegroundColor = Theme.AccentColor2;
                break;
            }

            button.Enabled = style != ButtonStyle.Disabled;
        }

        /// <summary>
        /// Same styling as the image overload. An optional background image, when passed, is hidden
        /// in every style.
        /// </summary>
        void StyleButton(TextButton button, ButtonStyle style, Image background = null)
        {
            switch (style)
            {
            case ButtonStyle.Disabled:
                button.ForegroundColor = Theme.AccentColor;
                if (background != null)
                    background.Visible = false;
                break;
            case ButtonStyle.Enabled:
                button.ForegroundColor = Theme.AccentColor;
                if (background != null)
                    background.Visible = false;
                break;
            case ButtonStyle.Selected:
                button.ForegroundColor = Theme.AccentColor2;
                if (background != null)
                    background.Visible = false;
                break;
            }

            button.Enabled = style != ButtonStyle.Disabled;
        }

        /// <summary>
        /// Rebuilds all visual state from the four selection fields and the keypad value. The match
        /// block runs first because it sets the Enabled flags of suit buttons 2 to 4, which the
        /// suit block then reads to decide which buttons are Disabled.
        /// </summary>
        void UpdateState()
        {
            var matchType = _selectedMatchType;
            var suitType = _selectedSuitType;
            var deckType = _selectedDeckType;
            var gameType = _selectedGameType;

            // The match size limits the suit choices. Match2 leaves suit buttons 3 and 4 on only
            // with a full or double deck, Match3 leaves button 4 on only with those decks, and
            // Match4 enables all of them. Suit button 1 is not touched here.
            if (matchType == MatchType.Match2)
            {
                _matchLabel.Text = LocalizableString.Formattable($"MATCH {2}");
                StyleButton(_match2Button, ButtonStyle.Selected);
                StyleButton(_match3Button, ButtonStyle.Enabled);
                StyleButton(_match4Button, ButtonStyle.Enabled);

                _suits2Button.Enabled = true;

                // Compares the enums' underlying values, so this passes for FullDeck and for any
                // DeckType declared with a value at or above it.
                if (deckType >= DeckType.FullDeck)
                {
                    _suits3Button.Enabled = true;
                    _suits4Button.Enabled = true;
                }
                else
                {
                    _suits3Button.Enabled = false;
                    _suits4Button.Enabled = false;
                }
            }
            else if (matchType == MatchType.Match3)
            {
                _matchLabel.Text = LocalizableString.Formattable($"MATCH {3}");
                StyleButton(_match2Button, ButtonStyle.Enabled);
                StyleButton(_match3Button, ButtonStyle.Selected);
                StyleButton(_match4Button, ButtonStyle.Enabled);

                _suits2Button.Enabled = true;
                _suits3Button.Enabled = true;

                if (deckType >= DeckType.FullDeck)
                {
                    _suits4Button.Enabled = true;
                }
                else
                {
                    _suits4Button.Enabled = false;
                }
            }
            else if (matchType == MatchType.Match4)
            {
                _matchLabel.Text = LocalizableString.Formattable($"MATCH {4}");
                StyleButton(_match2Button, ButtonStyle.Enabled);
                StyleButton(_match3Button, ButtonStyle.Enabled);
                StyleButton(_match4Button, ButtonStyle.Selected);

                _suits2Button.Enabled = true;
                _suits3Button.Enabled = true;
                _suits4Button.Enabled = true;
            }

            // Style supported suits.
            if (suitType == SuitType.OneSuit)
            {
                // Buttons up to the chosen suit count are marked Selected, and later ones Enabled;
                // any button switched off above becomes Disabled. For example, Match2 with
                // HalfDeck and FourSuits styles suits 1 and 2 as Selected and 3 and 4 as Disabled,
                // while the label still shows the chosen count.
                _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 1);
                StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
                StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
                StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
            }
            else if (suitType == SuitType.TwoSuits)
            {
                _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 2);
                StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
                StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
            }
            else if (suitType == SuitType.ThreeSuits)
            {
                _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 3);
                StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
            }
            else if (suitType == SuitType.FourSuits)
            {
                _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 4);
                StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
                StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            }

            // Style the deck builder.
            if (deckType == DeckType.HalfDeck)
            {
                // The counts in these labels match the text on the three set buttons.
                _setsLabel.Text = LocalizableString.FormatPlural("{0} MATCH", "{0} MATCHES", 10);
                StyleButton(_sets1Button, ButtonStyle.Selected);
                StyleButton(_sets2Button, ButtonStyle.Enabled);
                StyleButton(_sets3Button, ButtonStyle.Enabled);
            }
            else if (deckType == DeckType.FullDeck)
            {
                _setsLabel.Text = LocalizableString.FormatPlural("{0} MATCH", "{0} MATCHES", 13);
                StyleButton(_sets1Button, ButtonStyle.Enabled);
                StyleButton(_sets2Button, ButtonStyle.Selected);
                StyleButton(_sets3Button, ButtonStyle.Enabled);
            }
            else if (deckType == DeckType.DoubleDeck)
            {
                _setsLabel.Text = LocalizableString.FormatPlural("{0} MATCH", "{0} MATCHES", 26);
                StyleButton(_sets1Button, ButtonStyle.Enabled);
                StyleButton(_sets2Button, ButtonStyle.Enabled);
                StyleButton(_sets3Button, ButtonStyle.Selected);
            }

            // Tested as a flag rather than by equality, so any GameType value that includes Closed
            // highlights the blind button and anything else highlights the open button.
            if (gameType.HasFlag(GameType.Closed))
            {
                StyleButton(_gameTypeBlindButton, ButtonStyle.Selected);
                StyleButton(_gameTypeOpenButton, ButtonStyle.Enabled);
            }
            else
            {
                StyleButton(_gameTypeBlindButton, ButtonStyle.Enabled);
                StyleButton(_gameTypeOpenButton, ButtonStyle.Selected);
            }

            // A keypad value of zero shows plain PLAY; any other value is appended to the caption.
            if (_numberKeypad.Value != 0)
            {
                _startButton.Text = LocalizableString.Formattable($"PLAY {_numberKeypad.Value}");
            }
            else
            {
                _startButton.Text = LocalizableString.Localize("PLAY");
            }

            // Re-enables play, which StartButton_Tapped switches off after starting a game.
            _startButton.Enabled = true;
        }

        /// <summary>
        /// Keeps the caption in step with the raw keypad text while typing; an empty string falls
        /// back to plain PLAY.
        /// </summary>
        void NumberKeypad_TextChanged(object sender, string text)
        {
            if (text.Length != 0)
            {
                _startButton.Text = LocalizableString.Formattable($"PLAY {text}");
            }
            else
            {
                _startButton.Text = LocalizableString.Localize("PLAY");
            }

            _startButton.Enabled = true;
        }

        /// <summary>
        /// Commits the pending selections to Settings, then starts free play through the owning
        /// scene with the keypad number.
        /// </summary>
        void StartButton_Tapped()
        {
            // The value is read before Clear, because clearing resets the keypad that supplies the
            // number.
            var number = _numberKeypad.Value;
            _numberKeypad.Clear();

            int maxSuits;
            // The highest enabled suit button gives the suit cap. Button 2 is enabled under every
            // match size, so 2 is the lowest cap.
            if (_suits4Button.Enabled)
                maxSuits = 4;
            else if (_suits3Button.Enabled)
                maxSuits = 3;
            else
                maxSuits = 2;
            
            var settings = Settings.Instance;

            settings.MatchType = _selectedMatchType;
            // Caps the selection by comparing the SuitType's underlying integer with maxSuits and
            // casting the smaller one back. This keeps a suit count that UpdateState had disabled
            // from reaching Settings.
            settings.SuitType = (SuitType)Math.Min(maxSuits, (int)_selectedSuitType);
            settings.DeckType = _selectedDeckType;
            settings.GameType = _selectedGameType;

            StartScene.StartFreePlay(number);
            // Stays off until UpdateState, a keypad text change or a long press turns it back on.
            _startButton.Enabled = false;
        }

        /// <summary>
        /// Waits until the keypad closes, then re-enables play and calls UpdateState so the caption
        /// shows the entered value.
        /// </summary>
        async void StartButton_LongPressed()
        {
            await _numberKeypad.ShowAsync();
            _startButton.Enabled = true;
            UpdateState();
        }

        /// <summary>
        /// Casts the item's scene on each access. If the page is hosted in any other scene type,
        /// the cast throws InvalidCastException.
        /// </summary>
        JourneyStartScene StartScene => (JourneyStartScene)Scene;

        /// <summary>
        /// Only a DarkMode change restyles the page; other settings changes are ignored.
        /// </summary>
        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.DarkMode))
            {
                ApplyThemeMode();
            }
        }

        /// <summary>
        /// Re-applies the theme's text colours to the labels and play button and keeps the section
        /// backgrounds white, then calls UpdateState so the button colours are also taken from the
        /// current theme.
        /// </summary>
        void ApplyThemeMode()
        {
            _matchBackground.ForegroundColor = Color.White;
            _matchLabel.ForegroundColor = Theme.NormalTextColor;

            _suitsBackground.ForegroundColor = Color.White;
            _suitsLabel.ForegroundColor = Theme.NormalTextColor;

            _setsBackground.ForegroundColor = Color.White;
            _setsLabel.ForegroundColor = Theme.NormalTextColor;

            _gameBackground.ForegroundColor = Color.White;
            _gameLabel.ForegroundColor = Theme.NormalTextColor;

            _startButton.ForegroundColor = Theme.NormalTextColor;

            UpdateState();
        }
    }
}
