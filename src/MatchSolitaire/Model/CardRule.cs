/*
 * Base for rules that decide whether a move from the given source stacks to a destination is
 * allowed.
 */
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	public abstract class CardRule
	{
		protected CardRule()
		{
		}

		public abstract bool IsMoveValid(List<CardStack> sources, CardStack destination);
	}
}
