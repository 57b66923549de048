/*
 * Gives each one-time hint a named boolean kept in the platform's local settings under "HintFlag."
 * plus the field name. HintFlags creates every flag through Create, which also records it in a
 * list so that ClearAll can reset them all at once. Each read and write goes straight to the
 * settings service, so no value is held in memory.
 */
using System.Collections.Generic;
using NorreTo.PlatformServices;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// A one-time hint flag, kept in the local settings service.
    /// </summary>
    public sealed class HintFlag
    {
        private readonly string _key;

        internal HintFlag(string name)
        {
            // The prefix keeps these keys apart from other entries in the same local settings.
            _key = "HintFlag." + name;
        }

        public bool Value
        {
            // A missing key and a stored false both read as false, so a hint not yet shown needs
            // no stored entry.
            get => ServiceRegistry.Default.LocalSettings.TryGetValue(_key, out bool value) && value;
            set => ServiceRegistry.Default.LocalSettings.SetValue(_key, value);
        }

        /// <summary>
        /// Lets a flag be tested directly in a condition, as in if (!HintFlags.HasShownUndoHint); a
        /// null flag throws.
        /// </summary>
        public static implicit operator bool(HintFlag flag)
        {
            return flag.Value;
        }
    }

    public static class HintFlags
    {
        /// <summary>
        /// Must stay above the flags: static fields initialize in textual order, and Create adds to
        /// this list, so moving it below them would make Create fail on a null list.
        /// </summary>
        private static readonly List<HintFlag> All = new List<HintFlag>();

        /// <summary>
        /// Each key comes from nameof, so renaming a field changes its settings key and loses the
        /// value stored under the old name.
        /// </summary>
        public static readonly HintFlag EveryGameIsWinnable = Create(nameof(EveryGameIsWinnable));
        public static readonly HintFlag HasLongPressedLevelButton = Create(nameof(HasLongPressedLevelButton));
        public static readonly HintFlag HasPlayedDailyChallenge = Create(nameof(HasPlayedDailyChallenge));
        public static readonly HintFlag HasScrolledToCollectible = Create(nameof(HasScrolledToCollectible));
        public static readonly HintFlag HasShowCollectMatchHint = Create(nameof(HasShowCollectMatchHint));
        public static readonly HintFlag HasShownAdOptions = Create(nameof(HasShownAdOptions));
        public static readonly HintFlag HasShownCoinHint = Create(nameof(HasShownCoinHint));
        public static readonly HintFlag HasShownCollectCoinHint = Create(nameof(HasShownCollectCoinHint));
        public static readonly HintFlag HasShownCollectPowerUpHint = Create(nameof(HasShownCollectPowerUpHint));
        public static readonly HintFlag HasShownDailyChallengeHint = Create(nameof(HasShownDailyChallengeHint));
        public static readonly HintFlag HasShownDoubleDeckHint = Create(nameof(HasShownDoubleDeckHint));
        public static readonly HintFlag HasShownHalfDealHint = Create(nameof(HasShownHalfDealHint));
        public static readonly HintFlag HasShownHelpButtonHint = Create(nameof(HasShownHelpButtonHint));
        public static readonly HintFlag HasShownHintAutoplayButtonHint = Create(nameof(HasShownHintAutoplayButtonHint));
        public static readonly HintFlag HasShownHintAutoplayStartHint = Create(nameof(HasShownHintAutoplayStartHint));
        public static readonly HintFlag HasShownHintButtonHint = Create(nameof(HasShownHintButtonHint));
        public static readonly HintFlag HasShownHintDisableHint = Create(nameof(HasShownHintDisableHint));
        public static readonly HintFlag HasShownHintEnabledHint = Create(nameof(HasShownHintEnabledHint));
        public static readonly HintFlag HasShownLongPressUndoHint = Create(nameof(HasShownLongPressUndoHint));
        public static readonly HintFlag HasShownMatch2Hint = Create(nameof(HasShownMatch2Hint));
        public static readonly HintFlag HasShownMatch4Hint = Create(nameof(HasShownMatch4Hint));
        public static readonly HintFlag HasShownPowerupHint = Create(nameof(HasShownPowerupHint));
        public static readonly HintFlag HasShownProgressButtonHint = Create(nameof(HasShownProgressButtonHint));
        public static readonly HintFlag HasShownRewindHint = Create(nameof(HasShownRewindHint));
        public static readonly HintFlag HasShownRewindRedoHint = Create(nameof(HasShownRewindRedoHint));
        public static readonly HintFlag HasShownSinkPowerUpHint = Create(nameof(HasShownSinkPowerUpHint));
        public static readonly HintFlag HasShownStorePage = Create(nameof(HasShownStorePage));
        public static readonly HintFlag HasShownStuckHelp = Create(nameof(HasShownStuckHelp));
        public static readonly HintFlag HasShownStuckHint = Create(nameof(HasShownStuckHint));
        public static readonly HintFlag HasShownTeamEventChooseHint = Create(nameof(HasShownTeamEventChooseHint));
        public static readonly HintFlag HasShownTeamEventHint = Create(nameof(HasShownTeamEventHint));
        public static readonly HintFlag HasShownTeamEventNextHint = Create(nameof(HasShownTeamEventNextHint));
        public static readonly HintFlag HasShownTeamEventScoringHint = Create(nameof(HasShownTeamEventScoringHint));
        public static readonly HintFlag HasShownTeamEventTicketHint = Create(nameof(HasShownTeamEventTicketHint));
        public static readonly HintFlag HasShownTitlePage = Create(nameof(HasShownTitlePage));
        public static readonly HintFlag HasShownTwylaHint = Create(nameof(HasShownTwylaHint));
        public static readonly HintFlag HasShownUndoHint = Create(nameof(HasShownUndoHint));
        public static readonly HintFlag HasShownWildPowerUpHint = Create(nameof(HasShownWildPowerUpHint));
        public static readonly HintFlag HasStartedTutorial = Create(nameof(HasStartedTutorial));
        public static readonly HintFlag IsChallengesPageIntroComplete = Create(nameof(IsChallengesPageIntroComplete));
        public static readonly HintFlag IsCollectiblesPageIntroComplete = Create(nameof(IsCollectiblesPageIntroComplete));
        public static readonly HintFlag IsLevelsPageIntroComplete = Create(nameof(IsLevelsPageIntroComplete));

        /// <summary>
        /// Each call makes a new flag; two fields created with the same name would share one
        /// settings key.
        /// </summary>
        private static HintFlag Create(string name)
        {
            var flag = new HintFlag(name);
            All.Add(flag);
            return flag;
        }

        /// <summary>
        /// Arms every hint again.
        /// </summary>
        public static void ClearAll()
        {
            foreach (var flag in All)
            {
                // Writes false to each key rather than removing it; the getter reads both the same
                // way.
                flag.Value = false;
            }
        }
    }
}
