/*
 * Streams the effect's loop data into a DynamicSoundEffectInstance one chunk at a time. Every
 * BufferNeeded event submits the next chunk, and _position wraps from LoopEnd back to LoopStart.
 * Example: with BufferSize 1000, LoopStart 200 and LoopEnd 2500, chunks run 0–1000, 1000–2000,
 * 2000–2500, then 200–1200 and so on.
 */
using System;
using Microsoft.Xna.Framework.Audio;

namespace NorreTo.Game
{
    /// <summary>
    /// Plays a looping sound effect: from the start to the loop end, then again and again from the loop start.
    /// </summary>
    internal sealed class LoopingSoundEffectInstance : IDisposable
    {
        private readonly LoopingSoundEffect _effect;
        /// <summary>
        /// Offset into the effect's Data where the next submitted chunk starts.
        /// </summary>
        private int _position;

        public LoopingSoundEffectInstance(LoopingSoundEffect effect)
        {
            _effect = effect ?? throw new ArgumentNullException(nameof(effect));
            DynamicSoundEffectInstance = new DynamicSoundEffectInstance(effect.SampleRate, effect.Channels);
            DynamicSoundEffectInstance.BufferNeeded += (sender, e) => SubmitBuffer();
        }

        public DynamicSoundEffectInstance DynamicSoundEffectInstance { get; }

        public SoundState State
        {
            get { return DynamicSoundEffectInstance.State; }
        }

        public float Volume
        {
            set { DynamicSoundEffectInstance.Volume = value; }
        }

        public void Play()
        {
            if (State == SoundState.Stopped)
            {
                // Only a stopped instance restarts from the beginning; a paused one resumes from
                // its queued data.
                _position = 0;
                SubmitBuffer();
                // Two chunks are queued before playback, so one is waiting while the other plays.
                SubmitBuffer();
            }

            DynamicSoundEffectInstance.Play();
        }

        public void Stop()
        {
            DynamicSoundEffectInstance.Stop();
        }

        public void Dispose()
        {
            DynamicSoundEffectInstance.Dispose();
        }

        private void SubmitBuffer()
        {
            if (_position >= _effect.LoopEnd)
                _position = _effect.LoopStart;

            // A chunk never crosses LoopEnd, so the wrap above always happens at a chunk boundary.
            var count = Math.Min(_effect.BufferSize, _effect.LoopEnd - _position);
            DynamicSoundEffectInstance.SubmitBuffer(_effect.Data, _position, count);
            _position += count;
        }
    }
}
