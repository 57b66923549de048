/*
 * Shows a modal panel for a team event with up to four stacked layouts: choosing a team, buying a
 * ticket, following progress, and seeing results. Load builds every layout once and keeps
 * references to its controls. UpdateState reads EventManager.Instance, makes at most one layout
 * visible and fills it in, or hides the whole view when no state applies. UpdateView then shows
 * any one-time hint and registers the view as the scene's modal control. ShowAsync returns a task
 * that finishes only when Hide runs, which happens after a button action finishes, after a tap
 * that no child handles, or when there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using Label = NorreTo.Game.Controls.Label;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using FormattableString = System.FormattableString;

namespace MatchSolitaire.View 
{
    public sealed class EventView : Control
    {
        public EventView()
        {
            // Makes the view itself take part in hit testing, so HandlePointerEvent can see taps
            // that land outside the child controls.
            HitTestVisible = true;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            // Creates all four layouts up front, and UpdateState later sets their Visible flags.
            // Each layout is added as a direct child of this view.
            base.Load();

            // All three team images share this size value.
            var imageSize = new Size(75);
            var eventManager = EventManager.Instance;

            // choose team

            _chooseTeamLayout = new StackLayout(this)
            {
                Origin = Origin.Center,
                HitTestVisible = true
            };
            AddChild(_chooseTeamLayout);

            AddLabel(_chooseTeamLayout, LocalizableString.Localize("CHOOSE YOUR TEAM!"));

            // The team buttons start blank. SetTeamButtonState gives each one its icon, name and
            // tap action every time team selection is shown. The first button gets more top
            // padding to separate it from the heading.
            _team1Button = AddButton(_chooseTeamLayout, alignLeft: true, padding: 25);
            _team2Button = AddButton(_chooseTeamLayout, alignLeft: true, padding: 10);
            _team3Button = AddButton(_chooseTeamLayout, alignLeft: true, padding: 10);
            _team4Button = AddButton(_chooseTeamLayout, alignLeft: true, padding: 10);

            // buy ticket

            _buyLayout = new StackLayout(this)
            {
                Origin = Origin.Center,
                HitTestVisible = true
            };
            AddChild(_buyLayout);
            
            _buyTeamImage = new Image()
            {
                Origin = Origin.TopCenter,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White,
                Size = imageSize
            };
            _buyLayout.AddChild(_buyTeamImage, new Thickness(0, 0, 0, 20));

            AddHeading(_buyLayout, LocalizableString.Localize("CURRENT JACKPOT"));
            _buyJackpotLabel = AddLabel(_buyLayout, padding: -5);

            // The caption formats the count 100 into the singular or plural text. Because the
            // caption is non-null, AddButton makes this a 70-high button.
            _buyButton = AddButton(
                _buyLayout,
                BuyTicket_Tapped,
                LocalizableString.Localize("BUY TICKET"),
                LocalizableString.FormatPlural("{0} COIN TO ENTER", "{0} COINS TO ENTER", 100),
                Theme.TicketTexture,
                false,
                20);

            // progress

            _progressLayout = new StackLayout(this)
            {
                Origin = Origin.Center,
                HitTestVisible = true
            };
            AddChild(_progressLayout);
            
            _progressTeamImage = new Image()
            {
                Origin = Origin.TopCenter,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White,
                Size = imageSize
            };
            _progressLayout.AddChild(_progressTeamImage, new Thickness(0, 0, 0, 20));

            // The heading has no text yet because UpdateState switches it between "CURRENT
            // JACKPOT" and "JACKPOT" depending on IsOpen.
            _progressJackpotHeading = AddHeading(_progressLayout);
            _progressJackpotLabel = AddLabel(_progressLayout, padding: -5);

            AddHeading(_progressLayout, LocalizableString.Localize("TEAM SCORES"), padding: 10);
            // UpdateState feeds this histogram the four team scores in team-id order.
            _progressHistogramView = new EventHistogramView()
            {
                Origin = Origin.TopCenter,
                Size = new Size(200, 160),
            };
            _progressLayout.AddChild(_progressHistogramView, new Thickness(0, 5, 0, 0));

            // complete

            _completeLayout = new StackLayout(this)
            {
                Origin = Origin.Center,
                HitTestVisible = true
            };
            AddChild(_completeLayout);
            
            _completeTeamImage = new Image()
            {
                Origin = Origin.TopCenter,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White,
                Size = imageSize
            };
            _completeLayout.AddChild(_completeTeamImage, new Thickness(0, 0, 0, 10));

            AddHeading(_completeLayout, LocalizableString.Localize("EVENT RESULTS"), Theme.SmallFont);

            _completeWinnerLabel = AddLabel(_completeLayout, padding: -5);

            _completeHistogramView = new EventHistogramView()
            {
                Origin = Origin.TopCenter,
                Size = new Size(200, 160)
            };
            _completeLayout.AddChild(_completeHistogramView, new Thickness(0, 15, 0, 0));

            // This heading and the countdown below it are hidden while a reward can be claimed,
            // and the claim button shows in their place.
            _completeNextStartTimeHeading = AddHeading(_completeLayout, LocalizableString.Localize("NEXT EVENT"), Theme.SmallFont, 10);
            _completeNextStartTimeCountdown = AddCountdownLabel(_completeLayout, padding: -5);

            // The caption is an empty string rather than null, so AddButton reserves the taller 70
            // height for the ticket and coin caption that UpdateState writes later.
            _claimButton = AddButton(
                _completeLayout,
                ClaimReward_Tapped,
                LocalizableString.Localize("CLAIM PRIZE"),
                "",
                Theme.TicketTexture,
                false,
                25);
        }

        /// <summary>
        /// Adds a 240x30 label using NormalFont unless another font is given. The padding becomes
        /// the top margin only. The label is recorded in _headings so ApplyTheme gives it the
        /// accent colour.
        /// </summary>
        private Label AddHeading(StackLayout layout, string text = null, FontAsset font = null, int padding = 5)
        {
            if (font == null)
            {
                font = Theme.NormalFont;
            }
            var label = new Label()
            {
                Size = new Size(240, 30),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = text
            };
            layout.AddChild(label, new Thickness(0, padding, 0, 0));
            _headings.Add(label);
            return label;
        }
            
        /// <summary>
        /// Adds a 240x40 value label using LargeFont by default and records it in _labels. Callers
        /// pass padding -5 to pull the value up under the heading just above it.
        /// </summary>
        private Label AddLabel(StackLayout layout, string text = null, FontAsset font = null, int padding = 5)
        {
            if (font == null)
            {
                font = Theme.LargeFont;
            }
            var label = new Label()
            {
                Size = new Size(240, 40),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = text
            };
            layout.AddChild(label, new Thickness(0, padding, 0, 0));
            _labels.Add(label);
            return label;
        }

        /// <summary>
        /// The countdown uses heading size and font, but it goes into _labels, so ApplyTheme
        /// colours it as normal text rather than as a heading.
        /// </summary>
        private CountdownLabel AddCountdownLabel(StackLayout layout, string text = null, FontAsset font = null, int padding = 5)
        {
            if (font == null)
            {
                font = Theme.NormalFont;
            }
            var label = new CountdownLabel()
            {
                Size = new Size(240, 30),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = text
            };
            layout.AddChild(label, new Thickness(0, padding, 0, 0));
            _labels.Add(label);
            return label;
        }

        /// <summary>
        /// Left-aligned buttons (the team buttons) are 240 wide, and centred ones are 280. Height
        /// is 55 with a null caption and 70 otherwise. Every button is recorded in _buttons, so
        /// EnableButtons also reaches the buy and claim buttons.
        /// </summary>
        private TextButton AddButton(StackLayout layout, Action action = null, string text = null, string caption = null, TextureAsset icon = null, bool alignLeft = false, int padding = 5)
        {
            var font = Theme.LargeFont;
            var textAlignment = alignLeft ? Origin.MiddleLeft : Origin.Center;
            var width = alignLeft ? 240 : 280;
            var button = new TextButton()
            {
                Size = new Size(width, caption == null ? 55 : 70),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = textAlignment,
                Text = text,
                Caption = caption,
                Icon = icon,
                TappedAction = action
            };
            layout.AddChild(button, new Thickness(0, padding, 0, 0));
            _buttons.Add(button);
            return button;
        }

        public override void Measure()
        {
            base.Measure();

            // Each layout spans the full width, but each has its own fixed height.
            _chooseTeamLayout.Size = new Size(Size.Width, 360);
            _buyLayout.Size = new Size(Size.Width, 240);
            _progressLayout.Size = new Size(Size.Width, 360);
            _completeLayout.Size = new Size(Size.Width, 400);
        }

        public override void Arrange()
        {
            base.Arrange();

            // All four layouts get the same centre point and overlap each other. Only their
            // Visible flags decide which one is seen.
            var p = RenderBounds.Center.ToVector2();
            _chooseTeamLayout.Position = p;
            _buyLayout.Position = p;
            _progressLayout.Position = p;
            _completeLayout.Position = p;
        }

        /// <summary>
        /// This cast throws InvalidCastException if the view sits in any other scene type, and
        /// every hint and message depends on it.
        /// </summary>
        private JourneyStartScene StartScene => (JourneyStartScene)Scene;

        /// <summary>
        /// Only one display can be pending at a time, and a second call before Hide throws. The
        /// awaited task finishes when Hide completes _tcs.
        /// </summary>
        public async Task ShowAsync()
        {
            if (_tcs != null)
            {
                throw new InvalidOperationException("Modal event view already displayed.");
            }

            // The theme is applied on every show, so colours reflect the current ThemeManager
            // state.
            ApplyTheme();
            Visible = true;
            var tcs = new TaskCompletionSource<bool>();
            // _tcs must be set before UpdateView runs. UpdateState may call Hide straight away,
            // and with _tcs still null that Hide would not complete the task, so this await would
            // never return.
            _tcs = tcs;
            UpdateView();
            await tcs.Task;
        }

        /// <summary>
        /// This is async void, so the caller continues as soon as the first hint is awaited.
        /// Visible is checked after UpdateState because its final branch hides the view.
        /// </summary>
        private async void UpdateView()
        {
            UpdateState();
            if (!Visible)
            {
                return;
            }
            await ShowHint();
            // The view becomes the modal control only after the hint has been dismissed.
            Scene.SetModalControl(this, true, Theme.ControlBackgroundColor, true);
        }

        /// <summary>
        /// The layouts are checked in the same order UpdateState uses. Each hint's persisted flag
        /// is set only after the user dismisses it, so an interrupted hint will show again next
        /// time. The results layout has no hint here; its hint lives in DidHide.
        /// </summary>
        private async Task ShowHint()
        {
            if (_chooseTeamLayout.Visible)
            {
                if (!HintFlags.HasShownTeamEventChooseHint.Value)
                {
                    await StartScene.ShowInstructions(LocalizableString.Localize("JOIN A TEAM TO PLAY IN THE WEEKLY TEAM EVENT!"), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                    HintFlags.HasShownTeamEventChooseHint.Value = true;
                }
            }
            else if (_buyLayout.Visible)
            {
                if (!HintFlags.HasShownTeamEventTicketHint.Value)
                {
                    await StartScene.ShowInstructions(LocalizableString.Localize("BUY A TICKET TO ENTER THE TEAM EVENT AND PLAY FOR THE JACKPOT!"), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                    await StartScene.ShowInstructions(LocalizableString.Localize("TICKET SALES GO TO THE JACKPOT WHICH IS SPLIT BY THE WINNING TEAM."), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                    await StartScene.ShowInstructions(LocalizableString.Localize("YOU CAN STILL PLAY FOR YOUR TEAM WITHOUT A TICKET, BUT YOU WON'T BE ELIGIBLE FOR A PRIZE."), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                    HintFlags.HasShownTeamEventTicketHint.Value = true;
                }
            }
            else if (_progressLayout.Visible)
            {
                if (!HintFlags.HasShownTeamEventScoringHint.Value)
                {
                    await StartScene.ShowInstructions(LocalizableString.Localize("ALL THE COINS YOU COLLECT DURING THE EVENT BRING YOUR TEAM CLOSER TO VICTORY!"), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                    HintFlags.HasShownTeamEventScoringHint.Value = true;
                }
            }
        }

        public void Hide()
        {
            // Hide is also reached from UpdateState and from each button handler, so it can run
            // when nothing is pending. The null check makes that harmless.
            Visible = false;
            Scene.ModalControl = null;
            var tcs = _tcs;
            if (tcs != null)
            {
                // _tcs is cleared before the task completes. That way, a continuation that calls
                // ShowAsync again does not hit the "already displayed" check.
                _tcs = null;
                tcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// Runs only after a tap outside the controls closes the view. Hide does not change the
        /// layouts' Visible flags, so _completeLayout.Visible still tells whether the results were
        /// showing.
        /// </summary>
        private async void DidHide()
        {
            if (_completeLayout.Visible)
            {
                if (!HintFlags.HasShownTeamEventNextHint.Value)
                {
                    await StartScene.ShowInstructions(LocalizableString.Localize("COME BACK FOR A NEW TEAM EVENT EVERY WEEKEND!"), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                    HintFlags.HasShownTeamEventNextHint.Value = true;
                }
            }
        }

        private void SetTeamButtonState(TextButton button, int teamId)
        {
            // Team ids are 1-based and the icon list is 0-based. For example, team 3 uses
            // TeamIconTextures[2].
            button.Icon = Theme.TeamIconTextures[teamId - 1];
            button.IconTint = Color.White;
            button.Text = LocalizableString.ToUpper(EventManager.Instance.GetTeamName(teamId));
            // The lambda captures this call's teamId, so each button selects the team it is
            // currently showing.
            button.TappedAction = () => SelectTeam_Tapped(teamId);
        }

        private void UpdateState()
        {
            // The order of the checks sets the priority: team choice first, then ticket purchase,
            // then progress, then results. If none applies, the view hides.
            var eventManager = EventManager.Instance;

            if (eventManager.CanSelectTeam)
            {
                _chooseTeamLayout.Visible = true;
                _buyLayout.Visible = false;
                _progressLayout.Visible = false;
                _completeLayout.Visible = false;

                // team selection has changed, so populate the buttons with random teams for the new selection

                var teamIds = new int[] { 1, 2, 3, 4 };
                // Seeding from Environment.TickCount means the shuffled team order on the four
                // buttons usually differs between shows.
                var randomSequenceGenerator = new RandomSequenceGenerator(Environment.TickCount, false);
                randomSequenceGenerator.Shuffle(teamIds);
                SetTeamButtonState(_team1Button, teamIds[0]);
                SetTeamButtonState(_team2Button, teamIds[1]);
                SetTeamButtonState(_team3Button, teamIds[2]);
                SetTeamButtonState(_team4Button, teamIds[3]);
                // Turns the buttons back on after SelectTeam_Tapped disabled them.
                EnableButtons(true);
            }
            else if (eventManager.CanBuyTicket && eventManager.TicketCount == 0)
            {
                // This layout appears only while no ticket is held. With one or more tickets, an
                // active event falls through to the progress layout.
                _chooseTeamLayout.Visible = false;
                _buyLayout.Visible = true;
                _progressLayout.Visible = false;
                _completeLayout.Visible = false;

                _buyTeamImage.Source = ThemeManager.Instance.TeamIconTextures[eventManager.TeamId - 1];
                _buyJackpotLabel.Text = EventManager.GetAbbreviatedValue(eventManager.EventValue);
                _buyButton.Visible = true;
                _buyButton.Enabled = true;
            }
            else if (eventManager.IsActive)
            {
                _chooseTeamLayout.Visible = false;
                _buyLayout.Visible = false;
                _progressLayout.Visible = true;
                _completeLayout.Visible = false;

                _progressTeamImage.Source = ThemeManager.Instance.TeamIconTextures[eventManager.TeamId - 1];
                _progressJackpotHeading.Text = eventManager.IsOpen ? LocalizableString.Localize("CURRENT JACKPOT") : LocalizableString.Localize("JACKPOT");
                _progressJackpotLabel.Text = EventManager.GetAbbreviatedValue(eventManager.EventValue);
                // Scores are passed in fixed team-id order (1 to 4), not in the shuffled button
                // order.
                _progressHistogramView.SetSeries(new int[] { eventManager.Team1Score, eventManager.Team2Score, eventManager.Team3Score, eventManager.Team4Score });
            }
            else if (eventManager.IsComplete)
            {
                _chooseTeamLayout.Visible = false;
                _buyLayout.Visible = false;
                _progressLayout.Visible = false;
                _completeLayout.Visible = true;

                _completeTeamImage.Source = ThemeManager.Instance.TeamIconTextures[eventManager.TeamId - 1];

                var winningTeamId = eventManager.WinningTeamId;
                // A player whose team won sees a personal message. Everyone else sees the winning
                // team's upper-cased name.
                if (winningTeamId == eventManager.TeamId)
                {
                    _completeWinnerLabel.Text = LocalizableString.Localize("YOUR TEAM WON!");
                }
                else
                {
                    var winningTeamName = LocalizableString.ToUpper(eventManager.GetTeamName(winningTeamId));
                    _completeWinnerLabel.Text = LocalizableString.Formattable($"{winningTeamName} WON!");
                }

                _completeHistogramView.SetSeries(new int[] { eventManager.Team1Score, eventManager.Team2Score, eventManager.Team3Score, eventManager.Team4Score });

                _completeNextStartTimeCountdown.UtcEventTime = eventManager.NextStartTime;

                var ticketsLabel = LocalizableString.FormatPlural("{0} TICKET", "{0} TICKETS", eventManager.TicketCount);
                // The total is TicketCount times WinningTicketValue. For example, 2 tickets at 150
                // each gives "2 TICKETS = 300 COINS". It is computed even when the claim button
                // ends up hidden.
                var coinsLabel = LocalizableString.FormatPlural("{0} COIN", "{0} COINS", eventManager.TicketCount * eventManager.WinningTicketValue);
                _claimButton.Caption = ticketsLabel + " = " + coinsLabel;
                if (eventManager.CanClaimReward)
                {
                    _completeNextStartTimeHeading.Visible = false;
                    _completeNextStartTimeCountdown.Visible = false;
                    _claimButton.Visible = true;
                    _claimButton.Enabled = true;
                }
                else
                {
                    _completeNextStartTimeHeading.Visible = true;
                    _completeNextStartTimeCountdown.Visible = true;
                    _claimButton.Visible = false;
                    _claimButton.Enabled = false;
                }

                // The heading, countdown and claim button may have changed visibility, so the
                // stack recomputes its layout.
                _completeLayout.InvalidateLayout();
            }
            else
            {
                // No event state applies, so the view closes and any pending ShowAsync completes.
                Hide();
            }
        }

        /// <summary>
        /// Controls are coloured by the list they were recorded in: buttons get normal text with a
        /// 1-wide border, labels get normal text, and headings get AccentColor2.
        /// </summary>
        private void ApplyTheme()
        {
            foreach (var button in _buttons)
            {
                button.ForegroundColor = Theme.NormalTextColor;
                button.BorderWidth = 1;
            }
            foreach (var label in _labels)
            {
                label.ForegroundColor = Theme.NormalTextColor;
            }
            foreach (var label in _headings)
            {
                label.ForegroundColor = Theme.AccentColor2;
            }
            _progressHistogramView.ApplyTheme();
            _completeHistogramView.ApplyTheme();
        }

        /// <summary>
        /// Applies to every button created by AddButton across all four layouts.
        /// </summary>
        private void EnableButtons(bool enabled)
        {
            foreach (var button in _buttons)
            {
                button.Enabled = enabled;
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);
            // Only the Began state of a press that no child handled closes the view. Marking it
            // handled keeps that press from going further.
            if (!handled && e.State == PointerEventState.Began)
            {
                Hide();
                handled = true;
                // DidHide is not awaited, so any results hint appears after the view is already
                // closed.
                DidHide();
            }
            return handled;
        }

        private async void SelectTeam_Tapped(int teamId)
        {
            // All buttons are disabled while the request is pending, which blocks repeat taps.
            EnableButtons(false);
            if (await EventManager.Instance.TrySelectTeam(teamId))
            {
                // On success, UpdateView runs UpdateState again, which normally moves to the next
                // layout and may show that layout's hint.
                UpdateView();
            }
            else
            {
                Hide();
            }
        }

        private async void BuyTicket_Tapped()
        {
            _buyButton.Enabled = false;
            // The deficit is filled in by CanPurchaseEventTickets, and only the failure branch
            // uses it.
            var deficit = 0;
            if (Journey.Main.CanPurchaseEventTickets(1, out deficit))
            {
                if (await EventManager.Instance.BuyTicketAsync())
                {
                    await StartScene.ShowInstructions(LocalizableString.Localize("DON'T FORGET TO CLAIM YOUR PRIZE IF YOUR TEAM WINS THE EVENT!"), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
                }
            }
            else
            {
                // Math.Abs keeps the shown count positive whatever sign the deficit has.
                await StartScene.ShowInstructions(LocalizableString.FormatPlural("YOU NEED {0} MORE COIN TO BUY THIS TICKET!", "YOU NEED {0} MORE COINS TO BUY THIS TICKET!", Math.Abs(deficit)), default, default, default, LocalizableString.Localize("GOT IT"), default, default, default);
            }
            // The view closes whether the purchase succeeded, failed, or was never attempted.
            Hide();
        }

        private async void ClaimReward_Tapped()
        {
            // Disabling the claim button first stops a second claim while the first is awaited.
            _claimButton.Enabled = false;
            await EventManager.Instance.ClaimRewardAsync();
            // Hide runs once ClaimRewardAsync finishes, and its result is not checked.
            Hide();
        }

        private StackLayout _chooseTeamLayout;
        private TextButton _team1Button;
        private TextButton _team2Button;
        private TextButton _team3Button;
        private TextButton _team4Button;

        private StackLayout _buyLayout;
        private Image _buyTeamImage;
        private Label _buyJackpotLabel;
        private TextButton _buyButton;

        private StackLayout _progressLayout;
        private Image _progressTeamImage;
        private Label _progressJackpotHeading;
        private Label _progressJackpotLabel;
        private EventHistogramView _progressHistogramView;

        private StackLayout _completeLayout;
        private Image _completeTeamImage;
        private Label _completeWinnerLabel;
        private Label _completeNextStartTimeHeading;
        private CountdownLabel _completeNextStartTimeCountdown;
        private TextButton _claimButton;
        private EventHistogramView _completeHistogramView;

        /// <summary>
        /// These three lists are filled only by the Add helpers. ApplyTheme and EnableButtons
        /// iterate over them.
        /// </summary>
        private readonly List<Label> _headings = new List<Label>();
        private readonly List<Label> _labels = new List<Label>();
        private readonly List<TextButton> _buttons = new List<TextButton>();

        /// <summary>
        /// Set by ShowAsync and cleared by Hide, so it is non-null only while a display is pending.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
    }
}
