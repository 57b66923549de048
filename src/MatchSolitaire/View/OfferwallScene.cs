/*
 * Shows the ad offerwall as soon as the scene is navigated to, processes any rewards once it
 * returns, and then navigates back, whether the offerwall succeeded or threw. From five seconds
 * after arrival, any new press also navigates back.
 */
using NorreTo.Diagnostics;
using NorreTo.Game;
using System;

namespace MatchSolitaire.View
{
    public sealed class OfferwallScene : PopoverScene
    {
        private DateTime _cancelTimestamp;

        public OfferwallScene(GameBase game)
            : base(game)
        {
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Presses in the first five seconds after arrival go to the base handler instead of
            // closing the scene.
            _cancelTimestamp = DateTime.UtcNow.Add(TimeSpan.FromSeconds(5.0));

            ShowOfferwallAsync();
        }

        private async void ShowOfferwallAsync()
        {
            try
            {
                await AdManager.Instance.ShowOfferwallAsync();
                AdManager.Instance.ProcessOfferwallRewards();
            }
            catch (Exception e)
            {
                Trace.Write(3038628590u, e);
            }
            finally
            {
                Navigation.NavigateBack();
            }
        }

        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Make it easy and quick to cancel
            if (e.State == PointerEventState.Began &&
                DateTime.UtcNow >= _cancelTimestamp)
            {
                Navigation.NavigateBack();
                return true;
            }

            return base.HandlePointerEvent(e);
        }
    }
}
