/*
 * A modal overlay with two buttons that toggle dark mode and sound in the shared settings. Show
 * refreshes the labels and registers the menu as the scene's modal control, and Hide clears that
 * registration. A press that no button handles is swallowed, and a press outside the menu's bounds
 * closes it.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using ViewModel = MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class SettingsMenu : Control
	{
		private TextButton _darkModeButton;
		private TextButton _muteButton;

		public SettingsMenu()
		{
			HitTestVisible = true;
			BackgroundColor = Color.Gray * 0.75f;
		}

		private ThemeManager Theme => ThemeManager.Instance;

		public override void Load()
		{
			base.Load();
			_darkModeButton = new TextButton
			{
				Font = Theme.NormalFont,
				ForegroundColor = Theme.NormalTextColor,
				Origin = Origin.TopLeft,
				TextOrigin = Origin.Center,
				TappedAction = DarkModeButton_Pressed
			};
			AddChild(_darkModeButton);
			_muteButton = new TextButton
			{
				Font = Theme.NormalFont,
				ForegroundColor = Theme.NormalTextColor,
				Origin = Origin.TopLeft,
				TextOrigin = Origin.Center,
				TappedAction = MuteButton_Pressed
			};
			AddChild(_muteButton);
		}

		public override void Measure()
		{
			base.Measure();
			// Both buttons are 50 high and 40 narrower than the menu, matching the 20-pixel inset
			// used in Arrange. There the second button starts at y 70, directly below the first.
			_darkModeButton.Size = new Size(Size.Width - 40, 50);
			_muteButton.Size = new Size(Size.Width - 40, 50);
		}

		public override void Arrange()
		{
			base.Arrange();
			_darkModeButton.Position = new Vector2(20, 20);
			_muteButton.Position = new Vector2(20, 70);
		}

		private void UpdateState()
		{
			// Each label names the mode a press switches to, so with dark mode on the button reads
			// LIGHT MODE.
			_darkModeButton.Text = ViewModel.Settings.Instance.DarkMode ? "LIGHT MODE" : "DARK MODE";
			_muteButton.Text = ViewModel.Settings.Instance.SoundEnabled ? "SOUND OFF" : "SOUND ON";
		}

		public void Show()
		{
			UpdateState();
			Visible = true;
			Scene.IsModalBlurEnabled = true;
			Scene.ModalControl = this;
		}

		public void Hide()
		{
			Visible = false;
			Scene.ModalControl = null;
		}

		private void DarkModeButton_Pressed()
		{
			ViewModel.Settings.Instance.DarkMode = !ViewModel.Settings.Instance.DarkMode;
			UpdateState();
		}

		private void MuteButton_Pressed()
		{
			ViewModel.Settings.Instance.SoundEnabled = !ViewModel.Settings.Instance.SoundEnabled;
			UpdateState();
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			bool handled = base.HandlePointerEvent(e);

			// Returning true even for presses inside the menu keeps them from reaching the
			// controls beneath the modal.
			if (!handled && e.State == PointerEventState.Began)
			{
				Vector2 pt = e.GetPosition(this);

				if (!RenderBounds.Contains(pt))
				{
					Hide();
				}
				handled = true;
			}

			return handled;
		}
	}
}
