/*
 * Picks which collectible to show next by walking a shuffled list of registered collectibles,
 * skipping unselectable ones and reshuffling when the walk reaches the end. A queued collectible
 * takes precedence for one call if it is unlocked. Each pick is remembered so the next pick can
 * avoid an immediate repeat across a reshuffle by swapping in the last list entry.
 */
using System;
using System.Collections.Generic;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class CollectibleSelector
    {
        public static readonly CollectibleSelector Instance = new CollectibleSelector();

        private List<Collectible> _collectibles;
        private int _currentIndex;
        private CollectibleId _lastSelectedCollectibleId;
        private Collectible _queuedCollectible;
        private NorreTo.PlatformServices.RandomSequenceGenerator _random;

        private CollectibleSelector() 
        {
            this.Clear();
        }

        /// <summary>
        /// Replaces the list only when it is null or non-empty, so an already empty list is kept.
        /// The cursor goes to -1 so the next pick shuffles first.
        /// </summary>
        internal void Clear()
        {
            if (_collectibles == null || _collectibles.Count > 0)
                _collectibles = new List<Collectible>();
            _currentIndex = -1;
            _lastSelectedCollectibleId = CollectibleId.None;
            _queuedCollectible = null;
        }

        public void Add(Collectible collectible)
        {
            _collectibles.Add(collectible);
        }

        public bool TryGetCollectible(CollectibleId collectibleId, out Collectible collectible)
        {
            collectible = _collectibles.Find(c => c.Id == collectibleId);
            return collectible != null;
        }

        /// <summary>
        /// Returns CollectibleId.None when nothing is selectable. A queued collectible is used once
        /// if unlocked and is discarded either way.
        /// </summary>
        public CollectibleId GetNextCollectibleId()
        {
            CollectibleId collectibleId = CollectibleId.None;
            if (_queuedCollectible != null)
            {
                if (_queuedCollectible.IsUnlocked)
                {
                    collectibleId = _queuedCollectible.Id;
                    _lastSelectedCollectibleId = collectibleId;
                    _queuedCollectible = null;
                    return collectibleId;
                }
                _queuedCollectible = null;
            }

            if (_currentIndex < 0)
                Reset();
            // When the walk runs off the end, one reshuffle and retry follow; if nothing is
            // selectable even then, the id stays None.
            if (MoveNext())
            {
                collectibleId = Current.Id;
            }
            else
            {
                Reset();
                if (MoveNext())
                    collectibleId = Current.Id;
            }

            // If this new collectible is the same as the one last selected,
            // give priority to the last untried one in the list,
            // swapping the last one into this one's place.
            if (collectibleId != CollectibleId.None && collectibleId == _lastSelectedCollectibleId)
            {
                // Example: after A was picked, a reshuffle puts A, B, C in that order; C is
                // swapped to index 0 and chosen if selectable, and A moves to the end. When the
                // repeat already sits last, it is allowed.
                int lastIndex = _collectibles.Count - 1;
                if (_currentIndex != lastIndex)
                {
                    Collectible swap = _collectibles[lastIndex];
                    _collectibles[lastIndex] = _collectibles[_currentIndex];
                    _collectibles[_currentIndex] = swap;
                    if (swap.IsSelectable)
                        collectibleId = swap.Id;
                    else
                    {
                        // Last one isn't available anymore, so we're stuck.
                        // Use the same old one, and rely on stickiness to break the pattern of repetition
                        if (MoveNext())
                            collectibleId = Current.Id;
                    }
                }
            }

            _lastSelectedCollectibleId = collectibleId;
            return collectibleId;
        }

        public void QueueNextCollectible(Collectible collectible)
        {
            _queuedCollectible = collectible;
        }

        /// <summary>
        /// Creates the generator lazily, seeded from the tick count, and shuffles in place only
        /// with two or more entries; the cursor then sits before the first entry.
        /// </summary>
        private void Reset()
        {
            if (_random == null)
                _random = new NorreTo.PlatformServices.RandomSequenceGenerator(Environment.TickCount, false);
            if (_collectibles != null && _collectibles.Count > 1)
                _random.Shuffle(_collectibles);
            _currentIndex = -1;
        }

        /// <summary>
        /// Skips unselectable entries; returns false once the cursor passes the end, where it stays
        /// at Count.
        /// </summary>
        private bool MoveNext()
        {
            if (_collectibles == null)
                return false;

            do
            {
                _currentIndex++;
            }
            while (_currentIndex < _collectibles.Count && !_collectibles[_currentIndex].IsSelectable);
            return _currentIndex < _collectibles.Count;
        }

        /// <summary>
        /// Valid only after MoveNext has returned true.
        /// </summary>
        private Collectible Current => _collectibles[_currentIndex];
    }
}
