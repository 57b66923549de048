using System;

namespace NorreTo.Game {
    /******
     * SoundService class
     ******/

    /// <summary>
    /// Plays sound effects while sound is enabled.
    /// </summary>
    public sealed class SoundService {
        #region Static fields
        public static readonly SoundService Instance = new SoundService();
        #endregion Static fields

        #region Constructor
        private SoundService() {
            Enabled = true;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets whether sounds play; when false, Play does nothing.
        /// </summary>
        public bool Enabled {
            get;
            set;
        }
        #endregion Properties

        #region Methods

        public void Play(SoundEffectAsset soundEffect) {
            Play(soundEffect, SoundEffectAsset.DefaultVolume, false);
        }

        public void Play(SoundEffectAsset soundEffect, float volume, bool loop) {
            if (Enabled && soundEffect != null) {
                soundEffect.Play(volume, loop);
            }
        }

        public void Stop(SoundEffectAsset soundEffect, TimeSpan fadeDuration) {
            soundEffect?.Stop(fadeDuration);
        }
        #endregion Methods
    }
}
