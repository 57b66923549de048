using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	public sealed class MoveRule : CardRule
	{
		public MoveRule()
		{
		}

		public override bool IsMoveValid(List<CardStack> sources, CardStack destination)
		{
			if (sources == null || destination == null)
				return false; // Null input

			if (sources.Count != 1)
				return false; // No empty or multi source moves
			
			CardStack source = sources[0];

			// default MoveRule
			return IsMoveValid(source, destination);
		}

		/// <summary>
		/// Checks run in order: empty source, same stack, then source type. A destination that is
		/// none of Completed, Playing or Freecell falls through to false.
		/// </summary>
		public bool IsMoveValid(CardStack source, CardStack destination)
		{
			if (source == null || destination == null)
				return false; // Null input

			if (source.Count == 0)
				return false; // Ignore empty stack moves

			if (source == destination)
				return false; // Same stack move

			if (source.StackType == CardStackType.Completed)
				return false; // From pick up from waste is not allowed

			bool retVal = false;

			// No where to put cards in the wastepile.
			if (destination.StackType == CardStackType.Completed)
				retVal = false;
			else if (source.TopCard.IsLockedInPlace)
				retVal = false;
			else if (destination.StackType == CardStackType.Playing)
			{
				if (destination.Count == 0)
				{
					// Can always move to an empty pile
					retVal = true;
				}
				else
				{
					Card topCard = source.TopCard;
					Card bottomCard = destination.TopCard;

					if(CanBuild(topCard, bottomCard))
						retVal = true;
				}
			}
			else if(destination.StackType == CardStackType.Freecell)
			{
				// Can only move to an empty freecell
				retVal = destination.Count == 0;
			}

			return retVal;
		}

		/// <summary>
		/// The wild test runs first, so a wild card on either side overrides the locked and planter
		/// checks. Otherwise the cards need the same suit and must follow or precede each other.
		/// </summary>
		public static bool CanBuild(Card topCard, Card bottomCard)
		{
			if (topCard == null || bottomCard == null)
				return false;

			bool retVal = false;

			if(topCard.IsWild || bottomCard.IsWild)
			{
				// Wilds can build with anything
				retVal = true;
			}
			else if(topCard.IsLockedInPlace)
			{
				retVal = false;
			}
			else if(topCard.IsPlanter)
			{
				retVal = false;
			}
			else if (topCard.Suit == bottomCard.Suit)
			{
				if (topCard.Follows(bottomCard))
				{
					retVal = true;
				}
				else if (topCard.Precedes(bottomCard))
				{
					retVal = true;
				}
			}

			return retVal;
		}
	}
}
