/*
 * Maps voice-over keys to sound assets registered with the asset manager, loads and unloads them
 * together, and hands a requested one to the shared sound queue, which plays them one after
 * another.
 */
using System.Collections.Generic;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Holds the spoken instructions, loaded in the current language and played one at a time.
    /// </summary>
    public sealed class VoiceOverManager
    {
        private readonly AssetManager _assetManager;
        private readonly Dictionary<VoiceOverKey, SoundEffectAsset> _voiceOvers = new Dictionary<VoiceOverKey, SoundEffectAsset>();

        public VoiceOverManager(AssetManager assetManager)
        {
            _assetManager = assetManager;
        }

        public void Add(VoiceOverKey key, string assetPath)
        {
            // Adding a key that is already present replaces its asset; the asset is only
            // registered here and stays unloaded until LoadContent.
            _voiceOvers[key] = _assetManager.AddSoundEffect(assetPath, false);
        }

        public void LoadContent()
        {
            foreach (var voiceOver in _voiceOvers.Values)
            {
                voiceOver.Load();
            }
        }

        public void UnloadContent()
        {
            foreach (var voiceOver in _voiceOvers.Values)
            {
                voiceOver.Unload();
            }
        }

        public void Play(VoiceOverKey key)
        {
            // A key that was never added plays nothing and raises no error.
            if (_voiceOvers.TryGetValue(key, out var voiceOver))
            {
                SoundPlayerQueue.Default.Play(voiceOver);
            }
        }
    }
}
