/*
 * Builds a menu scene with a column of tappable link buttons. Three of them open a web page, while
 * the others go to a gift scene, start an invite-and-share flow or launch app-store rating. Load
 * creates a centered container holding a stack layout that every button is added to, plus a hidden
 * instructions panel used by the invite flow. Measure fixes the container and panel sizes, and
 * Arrange centers the container and places the panel by orientation. Each time the scene is
 * navigated to, the buttons are re-themed and re-enabled, and any press that no child handles
 * navigates back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.View
{
    public sealed class CommunityScene : MenuScene
    {
        /// <summary>
        /// Centered 300 by 455 container that holds the button layout; Arrange moves it to the
        /// middle of the scene.
        /// </summary>
        View _view;
        StackLayout _layout;
        /// <summary>
        /// Starts hidden; ShowInstructions reuses this single panel for every message of the invite
        /// flow.
        /// </summary>
        InstructionsView _instructionsView;

        public CommunityScene(GameBase game) : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // Origin Center lets Arrange place the container by its middle at the center of the
            // scene's render bounds.
            _view = new View()
            {
                Origin = Origin.Center,
                HitTestVisible = true,
            };
            AddChild(_view);

            // The layout fills the container from its top-left corner, because Measure copies the
            // container size and Arrange puts it at zero, so the buttons stack down from the
            // container's top edge.
            _layout = new StackLayout(_view)
            {
                Origin = Origin.TopLeft,
                HitTestVisible = true,
            };
            _view.AddChild(_layout);
            
            // Buttons appear in the order they are added here.
            AddHyperlink(LocalizableString.Localize("CHAT"), LocalizableString.Localize("CHAT ON DISCORD"), Theme.DiscordIconTexture, () =>
                {
                    UriNavigator.NavigateToUrl("https://discord.gg/example");
                }, closeView: true);

            AddHyperlink(LocalizableString.Localize("WATCH"), LocalizableString.Localize("WATCH US ON TWITCH"), Theme.TwitchIconTexture, () =>
                {
                    UriNavigator.NavigateToUrl("https://www.twitch.tv/examplegamestudio");
                }, closeView: true);

            AddHyperlink(LocalizableString.Localize("FOLLOW"), LocalizableString.Localize("FIND US ON FACEBOOK"), Theme.FacebookIconTexture, () =>
                {
                    UriNavigator.NavigateToUrl("https://facebook.com/examplegamestudio");
                }, closeView: true);

            // The gift and invite buttons run handlers of this scene instead of opening a page.
            AddHyperlink(LocalizableString.Localize("GIFT"), LocalizableString.Localize("SEND A GIFT"), Theme.GiftIconTexture, () =>
                {
                    GiftButton_Tapped();    
                }, closeView: false);

            AddHyperlink(LocalizableString.Localize("INVITE"), LocalizableString.Localize("100 FREE COINS"), Theme.InviteIconTexture, () =>
                {
                    InviteButton_Tapped();
                }, closeView: false);

            AddHyperlink(LocalizableString.Localize("RATE"), LocalizableString.Localize("SHARE THE LOVE"), Theme.RateIconTexture, FeedbackManager.Instance.LaunchAppStoreRating, closeView: true);

            // Added to the scene itself, not to the container, so Arrange positions it against the
            // whole scene size.
            _instructionsView = new InstructionsView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_instructionsView);
        }

        /// <summary>
        /// Each button is 280 wide inside the 300-wide container and gets padding pixels of top
        /// margin, 5 by default, so six 70-high buttons take 6 × 75 = 450 of the container's 455
        /// height.
        /// </summary>
        void AddHyperlink(string text, string caption, TextureAsset icon, Action action, int padding = 5, bool closeView = true)
        {
            var font = Theme.LargeFont;
            var button = new TextButton
            {
                Size = new Size(280, 70),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.MiddleLeft,
                Text = text,
                Caption = caption,
                Icon = icon,
                TappedAction = () => Button_OnTapped(action, closeView)
            };

            _layout.AddChild(button, new Thickness(0, padding, 0, 0));
        }

        private void Button_OnTapped(Action action, bool closeView)
        {
            action();
        }

		/// <summary>
		/// Runs the invite flow in order: request a reward URL, explain the reward, share the URL,
		/// then confirm.
		/// </summary>
		async void InviteButton_Tapped()
		{
			// The URL request starts before the instructions are shown and is awaited only after
			// them, so the fetch overlaps the time the player spends reading.
			var urlTask = InvitationManager.Instance.TryGetRewardedInvitationUrlAsync();

			// The two strings are the singular and plural wordings, with 100 passed as the count;
			// awaiting holds the share step until the panel's ShowAsync task completes.
			await ShowInstructions(
				text: LocalizableString.FormatPlural(
                    "INVITE A FRIEND AND EACH OF YOU WILL GET {0} COIN WHEN THEY TRY MATCH SOLITAIRE!",
                    "INVITE A FRIEND AND EACH OF YOU WILL GET {0} COINS WHEN THEY TRY MATCH SOLITAIRE!",
					100
				),
				lightDismiss: true,
				buttonText: LocalizableString.Localize("GOT IT")
			);

			var result = await urlTask;
			// When the URL request fails, the flow ends after the first message with no share and
			// no confirmation.
			if (result.Success)
			{
				// The confirmation is shown only when the share call returns true.
				if (await ShareManager.TryShareUrlAsync(result.Value.ToString(), "Match Solitaire", LocalizableString.Localize("Have you met your match? Check out Match Solitaire!")))
				{
					await ShowInstructions(
                        text: LocalizableString.Localize("DONE!\nYOU'LL GET YOUR REWARD WHEN YOUR FRIEND USES YOUR LINK TO PLAY THE GAME. "),
						buttonText: LocalizableString.Localize("GOT IT")
					);
				}
			}
		}

		void GiftButton_Tapped()
        {
            Navigation.NavigateTo(SceneManager.GiftSendScene, new PopoverSceneTransition());
        }

        public override void Measure()
        {
            base.Measure();
            _view.Size = new Size(300, 455);
            _layout.Size = _view.Size;
            // The panel keeps its own height; only its width is forced to 320.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);
        }

        public override void Arrange()
        {
            base.Arrange();

            var contentBoundsCenter = RenderBounds.Center.ToVector2();

            _view.Position = contentBoundsCenter;

            _layout.Position = Vector2.Zero;
            // The panel sits at the horizontal middle, a quarter of the way down in landscape and
            // a third in portrait; for a scene height of 600 that is y 150 versus y 200.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
            }
            else
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
            }
        }


        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplyTheme();

            // Every TextButton in the layout is re-enabled on each arrival, so a button left
            // disabled comes back enabled; children of other types are skipped.
            foreach (var button in _layout.Children)
            {
                var btn = button as TextButton;
                if (btn != null)
                {
                    btn.Enabled = true;
                }
            }
        }

        void ApplyTheme()
        {
            foreach (var child in _layout.Children)
            {
                var button = child as TextButton;
                if (button != null)
                {
                    button.ForegroundColor = Theme.NormalTextColor;
                    button.BorderWidth = 1;
                }
            }
        }

        /// <summary>
        /// Children get the event first; an unhandled press that begins anywhere else closes the
        /// scene by navigating back.
        /// </summary>
        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            var result = base.HandlePointerEvent(e);
            if (result == true)
                return true;

            if (e.State == PointerEventState.Began)
            {
                Navigation.NavigateBack();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plays the voice-over first when a key is given. It hides a panel that is already showing
        /// so the new message replaces it rather than stacking. The returned task completes when
        /// the panel's ShowAsync task does.
        /// </summary>
        async System.Threading.Tasks.Task ShowInstructions(string text, Vector2 translation = new Vector2(), VoiceOverKey voiceOverKey = VoiceOverKey.None, bool lightDismiss = false, string buttonText = null, bool? blurBackground = null, TimeSpan closeAfter = new TimeSpan(), bool isTriviaStyle = false)
        {
            if (voiceOverKey != VoiceOverKey.None)
            {
                Theme.VoiceOverManager.Play(voiceOverKey);
            }

            if (_instructionsView.Visible)
            {
                _instructionsView.Hide();
            }

            await _instructionsView.ShowAsync(text, translation, lightDismiss, buttonText, blurBackground, closeAfter, isTriviaStyle);
        }

        /// <summary>
        /// Nested container type that adds nothing to Control.
        /// </summary>
        sealed class View : Control
        {
            public View()
            {
            }
        }
    }
}
