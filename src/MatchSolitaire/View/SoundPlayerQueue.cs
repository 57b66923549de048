/*
 * Tracks one sound effect at a time through the shared Default instance: each Play fades out the
 * previously tracked effect over 1.5 seconds, starts the new one and remembers it so that Stop can
 * end it later.
 */
using NorreTo.Game;
using System;

namespace MatchSolitaire.View
{
    public sealed class SoundPlayerQueue
    {
        public static readonly SoundPlayerQueue Default = new SoundPlayerQueue();

        SoundEffectAsset _soundEffect;

        SoundPlayerQueue()
        {
        }

        public void Play(SoundEffectAsset soundEffect, bool loop = false)
        {
            if (_soundEffect != null)
            {
                SoundService.Instance.Stop(_soundEffect, TimeSpan.FromSeconds(1.5));
            }

            // Stopping an effect that is already playing makes it start over from the beginning.
            if (soundEffect.IsPlaying)
            {
                soundEffect.Stop(TimeSpan.Zero);
            }

            SoundService.Instance.Play(soundEffect, 1.0f, loop);
            _soundEffect = soundEffect;
        }

        public void Stop()
        {
            this.Stop(TimeSpan.Zero);
        }

        public void Stop(TimeSpan fadeDuration)
        {
            if (_soundEffect != null)
            {
                SoundService.Instance.Stop(_soundEffect, fadeDuration);
                // Clearing the field turns repeated Stop calls into no-ops.
                _soundEffect = null;
            }
        }
    }
}
