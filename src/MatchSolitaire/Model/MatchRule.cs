/*
 * Decides whether a group of stacks may be matched onto a completed stack. The group needs exactly
 * MatchSize sources, each of them not completed, non-empty and face up. Every top card must have
 * the same Value as the first source's top card.
 */
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	public sealed class MatchRule : CardRule
	{
		public MatchRule(int matchSize)
		{
			MatchSize = matchSize;
		}

		public int MatchSize { get; private set; }

		public bool Matches(Card card1, Card card2)
		{
			if(card1 == null || card2 == null)
				return false;

			return card1.Value == card2.Value;
		}

		public override bool IsMoveValid(List<CardStack> sources, CardStack destination)
		{
			if(sources == null || destination == null)
				return false; // Null input

			if(sources.Count != MatchSize)
				return false; // Can't possibly match

			if (destination.StackType != CardStackType.Completed)
				return false; // Can't match anywhere but waste

			// Do all sources have face up cards that match?
			bool retVal = true;
			// Each top card is compared with the first source's card, not with its neighbour; the
			// first stack therefore compares with itself.
			Card lastCard = sources[0].TopCard;
			foreach (CardStack stack in sources)
			{
				if(stack.StackType == CardStackType.Completed)
				{
					retVal = false;
					break;
				}

				if(stack.Count == 0)
				{
					retVal = false;
					break;
				}

				if(stack.TopCard.IsFaceDown)
				{
					retVal = false;
					break;
				}

				if(Matches(stack.TopCard,lastCard) == false)
				{
					retVal= false;
					break;
				}
			}

			return retVal;
		}
	}
}
