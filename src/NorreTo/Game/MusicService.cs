/*
 * Keeps one music player for the whole game, driving MediaPlayer. Play loads the song and starts
 * it at full volume. Stop(fadeDuration) only switches to Stopping; Update, called each frame,
 * lowers the volume linearly and calls Stop once the fade time has passed. Enabled is checked only
 * in Play, so turning it off does not stop a song that is already playing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using System;

namespace NorreTo.Game {
    /******
     * MusicService class
     ******/

    /// <summary>
    /// Plays one song at a time while sound is enabled.
    /// </summary>
    public sealed class MusicService {
        #region Static fields
        public static readonly MusicService Instance = new MusicService();
        #endregion Static fields

        #region Fields
        private TimeSpan _fadeDuration;
        private TimeSpan _fadeElapsed;
        #endregion Fields

        #region Constructor
        private MusicService() {
            Enabled = true;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets whether songs play; when false, Play does nothing.
        /// </summary>
        public bool Enabled {
            get;
            set;
        }

        public MusicServiceState State {
            get;
            private set;
        }
        #endregion Properties

        #region Methods

        public void Play(SongAsset song) {
            if (!Enabled || song == null) {
                return;
            }

            song.Load();
            // Volume goes back to full because an earlier fade may have lowered it; calling Play
            // during a fade therefore ends the fade.
            MediaPlayer.Volume = 1;
            MediaPlayer.Play(song.Song);
            State = MusicServiceState.Playing;
        }

        public void Stop() {
            if (State != MusicServiceState.Stopped) {
                MediaPlayer.Stop();
                State = MusicServiceState.Stopped;
            }
        }

        public void Stop(TimeSpan fadeDuration) {
            // Fades start only from Playing; calling Stop() while Stopping stops the song at once.
            if (State == MusicServiceState.Playing) {
                _fadeDuration = fadeDuration;
                _fadeElapsed = TimeSpan.Zero;
                State = MusicServiceState.Stopping;
            }
        }

        internal void Update(GameTime gameTime) {
            if (State == MusicServiceState.Stopping) {
                _fadeElapsed += gameTime.ElapsedGameTime;
                // A zero duration stops the song on the first Update, because the elapsed time is
                // then at least zero.
                if (_fadeElapsed >= _fadeDuration) {
                    Stop();
                } else {
                    // Volume falls linearly with elapsed time: with a 2 s fade, 0.5 s elapsed
                    // gives 0.75.
                    MediaPlayer.Volume = 1 - (float)(_fadeElapsed.TotalSeconds / _fadeDuration.TotalSeconds);
                }
            }
        }
        #endregion Methods
    }
}
