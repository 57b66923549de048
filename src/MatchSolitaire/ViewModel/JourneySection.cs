/*
 * Models a run of consecutive journey levels with a collectible and a power-up set, measured
 * against progress on Journey.Main. Optional subsections split the front of the range into smaller
 * runs, each with its own collectible. Assigning them numbers them in order from the section start
 * and moves the point where the section's own collectible unlocks to just after the last of them.
 * The collectible, progress and next-reward queries all compare the furthest level reached with
 * these boundaries, and NextSection lets the last level name the following section's collectible.
 */
using System;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class JourneySection
    {
        private Collectible _collectible;
        private PowerUp[] _powerUps;
        private JourneySubsection[] _subsections;
        /// <summary>
        /// First level at which the section's own collectible is the goal: StartLevelIndex with no
        /// subsections, otherwise StartLevelIndex plus all subsection level counts.
        /// </summary>
        private int _collectibleUnlockLevelIndex;

        public JourneySection NextSection;

        public JourneySection(string name, int startLevelIndex, int levelCount, 
            Collectible collectible, PowerUp[] powerUps)
        {
            this.Name = name;
            this.StartLevelIndex = startLevelIndex;
            // Inclusive end: start 21 with 20 levels ends at 40.
            this.EndLevelIndex = startLevelIndex + levelCount - 1;
            this.LevelCount = levelCount;

            _collectible = collectible;
            _powerUps = powerUps;
            _collectibleUnlockLevelIndex = startLevelIndex;
        }

        private Journey Parent
        {
            get
            {
                return Journey.Main;
            }
        }

        public string Name { get; }

        internal Collectible SectionCollectible { get { return _collectible; } }

        /// <summary>
        /// Without subsections this is the section's collectible. A locked section shows its first
        /// subsection's collectible. An unlocked section still inside its subsections walks them in
        /// order, stops at the first locked one, and shows the last unlocked subsection's
        /// collectible.
        /// </summary>
        public Collectible Collectible
        {
            get
            {
                var collectible = _collectible;
                if (_subsections != null)
                {
                    if (this.IsUnlocked)
                    {
                        if (this.Parent.FurthestLevelIndex < _collectibleUnlockLevelIndex)
                        {
                            var subsections = _subsections;
                            if (subsections != null)
                            {
                                foreach (var subsection in this.Subsections)
                                {
                                    if (!subsection.IsUnlocked)
                                    {
                                        break;
                                    }
                                    collectible = subsection.Collectible;
                                }
                            }
                        }
                    }
                    else
                    {
                        collectible = _subsections[0].Collectible;
                    }
                }
                return collectible;
            }
        }

        public CollectibleId CollectibleId
        {
            get
            {
                return this.Collectible?.Id ?? CollectibleId.None;
            }
        }

        public int StartLevelIndex { get; }

        public int LevelCount { get; }

        /// <summary>
        /// Reports the level range being worked through and the collectible it leads to. Example
        /// with start 21, 20 levels and subsections of 5 and 5 (unlock index 31): furthest 23 gives
        /// 21 and 5 with the second subsection's collectible; furthest 27 gives 26 and 5 with the
        /// section's collectible; furthest 33 gives 31 and 10 with the next section's collectible.
        /// </summary>
        public bool TryGetProgress(out CollectibleId nextCollectibleId,
            out int startLevelIndex, out int levelCount)
        {
            bool result = false;
            nextCollectibleId = CollectibleId.None;
            startLevelIndex = this.StartLevelIndex;
            levelCount = this.LevelCount;

            var subsections = this.Subsections;
            // Without subsections the whole section is the range, and the result is false only
            // when there is no next section.
            if (subsections == null)
            {
                if (this.NextSection != null)
                {
                    nextCollectibleId = this.NextSection.CollectibleId;
                    result = true;
                }
            }
            else
            {
                foreach (var subsection in this.Subsections)
                {
                    if (subsection.IsUnlocked)
                    {
                        startLevelIndex = subsection.StartLevelIndex;
                        levelCount = subsection.LevelCount;
                    }
                    else
                    {
                        nextCollectibleId = subsection.Collectible.Id;
                        result = true;
                        break;
                    }
                }

                // Reached only when every subsection is unlocked.
                if (!result)
                {
                    if (this.Parent.FurthestLevelIndex >= _collectibleUnlockLevelIndex)
                    {
                        startLevelIndex = _collectibleUnlockLevelIndex;
                        levelCount = this.EndLevelIndex - startLevelIndex + 1;
                        nextCollectibleId = this.NextSection?.CollectibleId ?? CollectibleId.None;
                    }
                    else
                    {
                        nextCollectibleId = _collectible.Id;
                    }
                    result = true;
                }
            }

            return result;
        }

        public int EndLevelIndex { get; }

        public bool IsComplete
        {
            // True once the furthest level is past EndLevelIndex: with start 21 and 20 levels,
            // from 41.
            get { return this.Parent.FurthestLevelIndex >= this.StartLevelIndex + this.LevelCount; }
        }

        public bool IsLocked
        {
            get { return this.Parent.FurthestLevelIndex < this.StartLevelIndex; }
        }

        public bool IsUnlocked
        {
            get { return this.Parent.FurthestLevelIndex >= this.StartLevelIndex; }
        }

        public bool IsCollectibleUnlocked
        {
            get { return this.Parent.FurthestLevelIndex >= _collectibleUnlockLevelIndex; }
        }

        public bool IsEnabled
        {
            // Developer mode enables every section whatever the progress.
            get { return this.IsUnlocked || Settings.Instance.IsDeveloperModeEnabled; }
        }

        public bool HasSubsections { get { return this.Subsections != null; } }

        public JourneySubsection[] Subsections
        {
            get
            {
                return _subsections;
            }
            // Also gives each subsection its journey and start level in array order and recomputes
            // the collectible unlock index, so subsections get their positions only through this
            // setter. Example: start 21 with counts 5 and 5 gives starts 21 and 26 and unlock
            // index 31.
            set
            {
                _subsections = value;
                _collectibleUnlockLevelIndex = this.StartLevelIndex;
                if (value != null)
                {
                    int subsectionStartLevelIndex = this.StartLevelIndex;
                    foreach (var subsection in value)
                    {
                        subsection.Journey = this.Parent;
                        subsection.StartLevelIndex = subsectionStartLevelIndex;
                        subsectionStartLevelIndex += subsection.LevelCount;

                        _collectibleUnlockLevelIndex += subsection.LevelCount;
                    }
                }
            }
        }

        /// <summary>
        /// Names the collectible a level completes. The section's last level gives the next
        /// section's first collectible, a subsection's last level gives the following subsection's,
        /// and the last subsection's final level gives the section's own; any other level gives
        /// None.
        /// </summary>
        internal CollectibleId GetCollectibleIdForLevel(JourneyLevel level)
        {
            CollectibleId collectibleId = CollectibleId.None;
            if (level.LevelIndex == this.EndLevelIndex
                && this.NextSection != null)
            {
                if (this.NextSection.HasSubsections)
                {
                    collectibleId = this.NextSection.Subsections[0].Collectible.Id;
                }
                else
                {
                    collectibleId = this.NextSection.CollectibleId;
                }
            }
            else if (_subsections != null)
            {
                bool isFound = false;
                JourneySubsection subsection = null;
                foreach (var candidate in _subsections)
                {
                    if (isFound)
                    {
                        // Next candidate after found.
                        subsection = candidate;
                        break;
                    }
                    else if (level.LevelIndex == candidate.EndLevelIndex)
                    {
                        // Found
                        isFound = true;
                    }

                }
                if (isFound)
                {
                    if (subsection != null)
                    {
                        collectibleId = subsection.Collectible.Id;
                    }
                    else
                    {
                        collectibleId = this.SectionCollectible.Id;
                    }
                }
            }
            return collectibleId;
        }

        public PowerUp[] GetPowerUps()
        {
            // Levels below 24 get a list built from the current level in place of the section's
            // set: none for levels 1 to 3, Undo from 4, plus Collect at 21, Wild at 22 and Sink at
            // 23, so level 22 gives Undo and Wild. When the current level lies outside this
            // section, the section's set is returned.
            if (this.TryGetCurrentLevel(out var level))
            {
                if (level.LevelIndex < 24)
                {
                    var powerUps = new System.Collections.Generic.List<PowerUp>();

                    if (level.LevelIndex > 3)
                    {
                        powerUps.Add(PowerUp.Undo);
                    }

                    if (level.LevelIndex == 23)
                    {
                        powerUps.Add(PowerUp.Sink);
                    }

                    if (level.LevelIndex == 22)
                    {
                        powerUps.Add(PowerUp.Wild);
                    }

                    if (level.LevelIndex == 21)
                    {
                        powerUps.Add(PowerUp.Collect);
                    }

                    return powerUps.ToArray();
                }
            }

            // Provide the power-ups advertised for this section.
            return _powerUps;
        }

        public bool ContainsLevel(int levelIndex)
        {
            return (levelIndex >= this.StartLevelIndex && levelIndex <= this.EndLevelIndex);
        }

        public bool TryGetCurrentLevel(out JourneyLevel level)
        {
            // The same range as ContainsLevel, written as StartLevelIndex plus LevelCount.
            int levelIndex = this.Parent.CurrentLevelIndex;
            if (levelIndex < this.StartLevelIndex
                || levelIndex >= (this.StartLevelIndex + this.LevelCount))
            {
                level = null;
                return false;
            }

            level = GetLevel(levelIndex);

            return true;
        }

        internal JourneyLevel GetLevel(int levelIndex)
        {
            // Throws for indexes outside this section; TryGetCurrentLevel checks the range first.
            if (levelIndex < this.StartLevelIndex
                || levelIndex > this.EndLevelIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(levelIndex));
            }

            return this.Parent.GetLevel(levelIndex);
        }

        public float GetPercentComplete()
        {
            float result;
            if (!IsUnlocked)
            {
                result = 0;
            }
            else if (this.IsComplete)
            {
                result = 1.0f;
            }
            else
            {
                // Fraction of the section's levels passed: start 21, 20 levels and furthest 26
                // give 5 / 20 = 0.25, clamped to the range 0 to 1.
                result = (float)(this.Parent.FurthestLevelIndex - this.StartLevelIndex) / (float)(this.LevelCount);
                if (result < 0)
                {
                    result = 0;
                }
                else if (result > 1.0f)
                {
                    result = 1.0f;
                }
            }
            return result;
        }

        public bool IsCurrent
        {
            get { return this.ContainsLevel(this.Parent.CurrentLevelIndex); }
        }

        public bool IsFurthest
        {
            get { return this.ContainsLevel(Parent.FurthestLevelIndex); }
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"Name: {this.Name} StartLevelIndex: {this.StartLevelIndex} LevelCount: {this.LevelCount} IsComplete: {this.IsComplete} IsLocked: {this.IsLocked} IsEnabled: {this.IsEnabled}");
        }
    }
}
