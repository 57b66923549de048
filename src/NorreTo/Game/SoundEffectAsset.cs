using NorreTo.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Collections.Generic;
using System.IO;
using Trace = NorreTo.Diagnostics.Trace;

namespace NorreTo.Game {
    /******
     * AudioMarker, SoundEffectAsset
     ******/

    /// <summary>
    /// A struct for marking an instant in time within an audio asset.
    /// </summary>
    public struct AudioMarker {
        #region Fields
        /// <summary>
        /// The sample in an audio asset that represents the desired instant.
        /// </summary>
        public int Sample;

        /// <summary>
        /// The sample rate in hertz.
        /// </summary>
        public int SampleRate;
        #endregion Fields

        #region Methods

        /// <summary>
        /// Create a new audio marker instance based on a sample index and sample rate.
        /// </summary>
        /// <param name="sample">The sample used to identify a point within an audio track.</param>
        /// <param name="sampleRate">The sample rate at which the audio asset was recorded.</param>
        /// <returns>A struct that holds that points the position of the sample being identified with its required sample rate.</returns>
        public static AudioMarker Create(int sample, int sampleRate) {
            return new AudioMarker {
                Sample = sample,
                SampleRate = sampleRate
            };
        }

        /// <summary>
        /// Rescales a sample index to another rate, rounding to nearest. For example, 22050 at
        /// 44100 Hz becomes 11025 at 22050 Hz, and 1000 at 44100 Hz becomes 1088 at 48000 Hz. Using
        /// double avoids int overflow in Sample * sampleRate.
        /// </summary>
        internal static int GetSample(AudioMarker marker, int sampleRate) {
            // Using floating point math here intentionally.

            return (int)((double)marker.Sample * (double)sampleRate / marker.SampleRate + 0.50);
        }
        #endregion Methods
    }

    /// <summary>
    /// Class for sound effect assets.
    /// </summary>
    public class SoundEffectAsset : Asset {
        #region Constructor

        // <summary>
        // Initializes a new instance of the SoundEffectAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        internal SoundEffectAsset(AssetManager assetManager, string name)
            : this(assetManager, name, null, null) {
        }

        // <summary>
        // Initializes a new instance of the SoundEffectAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        // <param name="loopStart">Marker for buffer locations after which to not loop wrap to the start but stop playing</param>
        // <param name="loopEnd">Marker for buffer locations beyond which to wrap to the start</param>
        internal SoundEffectAsset(AssetManager assetManager, string name, AudioMarker loopStart, AudioMarker loopEnd)
            : this(assetManager, name, null, null) {
            // Set after the chained constructor, which leaves both markers at their defaults.
            LoopStart = loopStart;
            LoopEnd = loopEnd;
        }

        /// <summary>
        /// Guards _fadingInstances, which is touched by Stop, StopFading and Update.
        /// </summary>
        private readonly object _syncObject = new object();

        // <summary>
        // Initializes a new instance of the SoundEffectAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        // <param name="instance">The instance name for this asset.</param>
        private SoundEffectAsset(AssetManager assetManager, string name, string instance, SoundEffectAsset parent)
            : base(assetManager, name, instance) {
            _instances = new List<SoundEffectInstance>(10);
            _loopingInstances = new List<LoopingSoundEffectInstance>(10);
            _fadingInstances = new HashSet<SoundEffectInstance>();
            _fadeAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut) {
                EasingMode = EasingMode.EaseOut
            });
            // Null for the root asset. A child made by CreateInstance plays its parent's loaded
            // sound data but keeps its own instance pools and fade.
            _parent = parent;
        }
        #endregion Constructor

        #region Public methods

        // <summary>
        // Creates a new instance of the sound effect asset.
        // </summary>
        // <returns>A new SoundEffectAsset instance.</returns>
        public SoundEffectAsset CreateInstance() {
            // Each child gets a unique instance name and its own update registration so its fade
            // advances. It is not added to either asset table, so UnloadContent never reaches it.
            var instance = new SoundEffectAsset(AssetManager, Name, Guid.NewGuid().ToString("N"), this);
            AssetManager.RegisterAssetForUpdate(instance);
            return instance;
        }

        private SoundEffectInstance GetInstance() {
            SoundEffectInstance instance = null;

            if (_instances.Count > 0) {
                foreach (var availableInstance in _instances) {
                    // Reuses only instances that are stopped and not waiting on a fade. A stopped
                    // instance still in _fadingInstances would keep having its volume changed by
                    // the fade.
                    if (availableInstance.State == SoundState.Stopped && !_fadingInstances.Contains(availableInstance)) {
                        instance = availableInstance;
                        break;
                    }
                }
            }

            if (instance == null) {
                if (_parent != null) {
                    // Children create instances from the parent's SoundEffect; their own
                    // _soundEffect stays null.
                    instance = _parent._soundEffect.CreateInstance();
                } else {
                    instance = _soundEffect.CreateInstance();
                }

                _instances.Add(instance);
                Trace.Write(TraceType.SoundEffect, "Created new sound effect instance [{0}]", _instances.Count, Name);
            }

            // Reset so that a reused instance does not keep a faded-out volume.
            instance.Volume = DefaultVolume;
            return instance;
        }

        private LoopingSoundEffectInstance GetLoopingInstance() {
            LoopingSoundEffectInstance instance = null;

            if (_loopingInstances.Count > 0) {
                foreach (var availableInstance in _loopingInstances) {
                    // The fading set holds the wrapped DynamicSoundEffectInstance, so that is what
                    // is checked.
                    if (availableInstance.State == SoundState.Stopped && !_fadingInstances.Contains(availableInstance.DynamicSoundEffectInstance)) {
                        instance = availableInstance;
                        break;
                    }
                }
            }

            if (instance == null) {
                if (_parent != null) {
                    instance = _parent._loopingSoundEffect.CreateInstance();
                } else {
                    instance = _loopingSoundEffect.CreateInstance();
                }

                _loopingInstances.Add(instance);
                Trace.Write(TraceType.SoundEffect, "Created new looping sound effect instance [{0}]", _loopingInstances.Count, Name);
            }

            instance.Volume = DefaultVolume;
            return instance;
        }
        #endregion Public methods

        #region Properties
        /// <summary>
        /// Gets the duration of the underlying sound effect.
        /// </summary>
        public TimeSpan Duration {
            get {
                if (_parent != null) {
                    return _parent.Duration;
                }

                return _duration;
            }
        }

        /// <summary>
        /// Gets whether or not the sound effect is currently running (or paused).
        /// </summary>
        public bool IsPlaying {
            get {
                // A paused instance counts as playing.
                var isPlaying = false;

                // Check for a non-stopped instance.
                if (_instances.Count > 0) {
                    foreach (var i in _instances) {
                        if (i.State != SoundState.Stopped) {
                            isPlaying = true;
                            break;
                        }
                    }
                }

                if (_loopingInstances.Count > 0) {
                    foreach (var i in _loopingInstances) {
                        if (i.State != SoundState.Stopped) {
                            isPlaying = true;
                            break;
                        }
                    }
                }

                return isPlaying;
            }
        }
        #endregion Properties

        #region Internal methods
        internal void Play(float volume = DefaultVolume, bool loop = false) {
            // The parent's data decides the mode: the plain effect if it is loaded, otherwise the
            // looping one. If neither is loaded, nothing plays.
            var source = _parent ?? this;
            if (source._soundEffect != null) {
                var instance = GetInstance();
                if (instance != null) {
                    instance.IsLooped = loop;
                    instance.Volume = volume;

                    // Ignore play limit.
                    try {
                        // InstancePlayLimitException is logged and swallowed, so a play beyond the
                        // platform's voice limit fails silently.
                        instance.Play();
                    } catch (InstancePlayLimitException ex) {
                        Trace.Write(TraceType.Exception, ex);
                    }
                }
            } else if (source._loopingSoundEffect != null) {
                var instance = GetLoopingInstance();
                if (instance != null) {
                    instance.Volume = volume;
                    instance.Play();
                }
            }
        }

        internal void Stop(TimeSpan duration) {
            if (_instances.Count == 0 && _loopingInstances.Count == 0) {
                return;
            }

            // A zero duration stops every instance at once, with no fade.
            if (duration == TimeSpan.Zero) {
                foreach (var instance in _instances) {
                    instance.Stop();
                }

                foreach (var instance in _loopingInstances) {
                    instance.Stop();
                }
            } else {
                lock (_syncObject) {
                    foreach (var instance in _instances) {
                        // Add playing instances to fading instances so a new instance will be used if Play is called before the fade out has finished.
                        if (instance.State == SoundState.Playing) {
                            _fadingInstances.Add(instance);
                        } else if (instance.State == SoundState.Paused) {
                            // Paused instances are stopped outright rather than faded.
                            instance.Stop();
                        }
                    }

                    foreach (var instance in _loopingInstances) {
                        // Add playing instances to fading instances so a new instance will be used if Play is called before the fade out has finished.
                        if (instance.State == SoundState.Playing) {
                            _fadingInstances.Add(instance.DynamicSoundEffectInstance);
                        } else if (instance.State == SoundState.Paused) {
                            instance.Stop();
                        }
                    }

                    // A fade that is already running is not restarted. Instances added now follow
                    // its remaining curve and are stopped along with the rest when it ends. The
                    // fade always runs from 1.0 down to 0, whatever the current volume is.
                    if (_fadingInstances.Count > 0 && !_fadeAnimation.IsRunning) {
                        _fadeAnimation.Start(DefaultVolume, 0.0f, TimeSpan.Zero, duration, StopFading);
                    }
                }
            }
        }

        private void StopFading() {
            lock (_syncObject) {
                // Stopped instances stay in the pools and can be reused by GetInstance.
                foreach (var instance in _fadingInstances) {
                    instance.Stop();
                }

                _fadingInstances.Clear();
            }
        }
        #endregion Internal methods

        #region Loads and Unloads

        internal override void Load(CustomContentManager contentManager) {
            if (_parent == null) {
                // The looping path is taken only when the loop start has both a nonzero sample and
                // a nonzero rate; a marker at sample 0 uses the plain path.
                if (LoopStart.Sample != 0 && LoopStart.SampleRate != 0) {
                    // Reads the .xnb file directly, bypassing the content manager, so this data
                    // never appears in its cache.
                    SoundEffectLoader.LoadFromXnb(Path.Combine(ContentManager.RootDirectory, Name) + ".xnb", out var waveFormat, out var data, out var loopingSampleCount);
                    SoundEffectLoader.ConvertWaveToPcm16(waveFormat, data, out var outFormat, out var outData);
                    _loopingSoundEffect = new LoopingSoundEffect(outFormat, outData, LoopStart, LoopEnd);
                    // For example, 88200 samples at 44100 Hz gives 2 seconds.
                    _duration = TimeSpan.FromSeconds((double)loopingSampleCount / waveFormat.SampleRate);
                    return;
                }

                if (_soundEffect == null) {
                    _soundEffect = contentManager.Load<SoundEffect>(this);
                    _duration = _soundEffect.Duration;
                    // One instance is created up front so the first Play can reuse it.
                    _instances.Add(_soundEffect.CreateInstance());
                }
            }
        }

        public override void Unload() {
            foreach (var instance in _instances) {
                instance.Dispose();
            }

            _instances.Clear();

            foreach (var instance in _loopingInstances) {
                instance.Dispose();
            }

            _loopingInstances.Clear();

            // Children never hold _soundEffect, so unloading a child never removes the parent's
            // cache entry.
            if (_soundEffect != null) {
                _soundEffect.Dispose();
                _soundEffect = null;
                ContentManager.Unload(Name);
            }
        }
        #endregion Loads and Unloads
        #region Updates
        internal override void Update(GameTime gameTime) {
            base.Update(gameTime);

            // Update the animation.
            if (_fadeAnimation.IsRunning) {
                // The animation advances first, so the volume written below is the current frame's
                // value.
                _fadeAnimation.Update(gameTime);

                if (_fadingInstances.Count > 0) {
                    // Set the volume of the fading sound effects.
                    lock (_syncObject)
                        foreach (var instance in _fadingInstances)
                            instance.Volume = _fadeAnimation.Value;
                }
            }
        }
        #endregion Updates
        #region Private fields

        private SoundEffect _soundEffect;
        private readonly List<SoundEffectInstance> _instances;

        private LoopingSoundEffect _loopingSoundEffect;
        private readonly List<LoopingSoundEffectInstance> _loopingInstances;

        // The instances that are currently fading out.
        private readonly HashSet<SoundEffectInstance> _fadingInstances;

        private readonly FloatAnimation _fadeAnimation;

        /// <summary>
        /// 1.0 is full volume; fades run from here down to 0.
        /// </summary>
        internal const float DefaultVolume = 1.0f;

        private SoundEffectAsset _parent;
        private TimeSpan _duration;
        private AudioMarker LoopStart;
        private AudioMarker LoopEnd;
        #endregion Private fields
    }
}
