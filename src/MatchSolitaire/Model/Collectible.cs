/*
 * Defines a fixed set of shared collectible instances, one per CollectibleId, built through a
 * private constructor so no other instances can be created. Each instance carries two flags that
 * callers set, unlocked and selectable, plus a CanSelect value fixed when it is built. The getters
 * combine these with a static debug switch, so what callers read can differ from what was stored.
 * Because the instances are static and shared, setting a flag on one changes it for every holder
 * of that reference.
 */
using System;

namespace MatchSolitaire.Model
{
	/// <summary>
	/// Game object that the player can collect.
	/// </summary>
	public sealed class Collectible
	{
		/// <summary>
		/// Identity of the collectible; Equals is not overridden, so two references are equal only
		/// when they are the same static instance.
		/// </summary>
		public readonly CollectibleId Id;

		/// <summary>
		/// Like the animal entries, None is built with CanSelect true, so it can report as
		/// selectable once its flag is set.
		/// </summary>
		public static readonly Collectible None = new Collectible(CollectibleId.None);

		public static readonly Collectible MagicBear = new Collectible(CollectibleId.MagicBear);
		public static readonly Collectible TutuPig = new Collectible(CollectibleId.TutuPig);
		public static readonly Collectible PartyPlatypus = new Collectible(CollectibleId.PartyPlatypus);
		public static readonly Collectible SoccerElephant = new Collectible(CollectibleId.SoccerElephant);
		public static readonly Collectible JugglingSloth = new Collectible(CollectibleId.JugglingSloth);
		public static readonly Collectible BusinessDeer = new Collectible(CollectibleId.BusinessDeer);
		public static readonly Collectible UnicycleHippo = new Collectible(CollectibleId.UnicycleHippo);
		public static readonly Collectible SkateboardDog = new Collectible(CollectibleId.SkateboardDog);
		public static readonly Collectible BasketballGiraffe = new Collectible(CollectibleId.BasketballGiraffe);
		public static readonly Collectible KaraokeChicken = new Collectible(CollectibleId.KaraokeChicken);
		public static readonly Collectible Penguin = new Collectible(CollectibleId.Penguin);
		public static readonly Collectible Pigeon = new Collectible(CollectibleId.Pigeon);
		public static readonly Collectible Owl = new Collectible(CollectibleId.Owl);
		public static readonly Collectible Crane = new Collectible(CollectibleId.Crane);
		public static readonly Collectible Camel = new Collectible(CollectibleId.Camel);
		public static readonly Collectible Rhino = new Collectible(CollectibleId.Rhino);
		public static readonly Collectible Goat = new Collectible(CollectibleId.Goat);
		public static readonly Collectible Rabbit = new Collectible(CollectibleId.Rabbit);
		public static readonly Collectible Beaver = new Collectible(CollectibleId.Beaver);
		public static readonly Collectible Bison = new Collectible(CollectibleId.Bison);
		public static readonly Collectible Lion = new Collectible(CollectibleId.Lion);
		public static readonly Collectible Turtle = new Collectible(CollectibleId.Turtle);
		public static readonly Collectible Dragon = new Collectible(CollectibleId.Dragon);
		public static readonly Collectible Dolphin = new Collectible(CollectibleId.Dolphin);
		public static readonly Collectible Kangaroo = new Collectible(CollectibleId.Kangaroo);
		public static readonly Collectible Snail = new Collectible(CollectibleId.Snail);
		public static readonly Collectible Octopus = new Collectible(CollectibleId.Octopus);
		public static readonly Collectible Chameleon = new Collectible(CollectibleId.Chameleon);
		public static readonly Collectible Hedgehog = new Collectible(CollectibleId.Hedgehog);
		public static readonly Collectible Husky = new Collectible(CollectibleId.Husky);
		public static readonly Collectible Otters = new Collectible(CollectibleId.Otters);
		public static readonly Collectible Orangutan = new Collectible(CollectibleId.Orangutan);
		/// <summary>
		/// The three parts and the composite are four separate instances with their own flags;
		/// nothing here ties the composite's unlock or selectable state to its parts.
		/// </summary>
		public static readonly Collectible Nessie1 = new Collectible(CollectibleId.Nessie1);
		public static readonly Collectible Nessie2 = new Collectible(CollectibleId.Nessie2);
		public static readonly Collectible Nessie3 = new Collectible(CollectibleId.Nessie3);
		public static readonly Collectible Nessie = new Collectible(CollectibleId.Nessie); // Normal usage: Full Nessie, composite of 3 parts
		public static readonly Collectible MythicDragon1 = new Collectible(CollectibleId.MythicDragon1);
		public static readonly Collectible MythicDragon2 = new Collectible(CollectibleId.MythicDragon2);
		public static readonly Collectible MythicDragon3 = new Collectible(CollectibleId.MythicDragon3);
		public static readonly Collectible MythicDragon = new Collectible(CollectibleId.MythicDragon);
		public static readonly Collectible Pegasus1 = new Collectible(CollectibleId.Pegasus1);
		public static readonly Collectible Pegasus2 = new Collectible(CollectibleId.Pegasus2);
		public static readonly Collectible Pegasus3 = new Collectible(CollectibleId.Pegasus3);
		public static readonly Collectible Pegasus = new Collectible(CollectibleId.Pegasus);
		public static readonly Collectible Lloodle1 = new Collectible(CollectibleId.Lloodle1);
		public static readonly Collectible Lloodle2 = new Collectible(CollectibleId.Lloodle2);
		public static readonly Collectible Lloodle3 = new Collectible(CollectibleId.Lloodle3);
		public static readonly Collectible Lloodle = new Collectible(CollectibleId.Lloodle);
		public static readonly Collectible Phoenix1 = new Collectible(CollectibleId.Phoenix1);
		public static readonly Collectible Phoenix2 = new Collectible(CollectibleId.Phoenix2);
		public static readonly Collectible Phoenix3 = new Collectible(CollectibleId.Phoenix3);
		public static readonly Collectible Phoenix = new Collectible(CollectibleId.Phoenix);
		/// <summary>
		/// FinalTrophy and the entries from Coin down pass false, so IsSelectable always returns
		/// false for them, even in debug mode.
		/// </summary>
		public static readonly Collectible FinalTrophy = new Collectible(CollectibleId.FinalTrophy, false);

		public static readonly Collectible Coin = new Collectible(CollectibleId.Coin, false);
		public static readonly Collectible Wildcard = new Collectible(CollectibleId.Wildcard, false);
		public static readonly Collectible Collect = new Collectible(CollectibleId.Collect, false);
		public static readonly Collectible Sink = new Collectible(CollectibleId.Sink, false);
		public static readonly Collectible Hint = new Collectible(CollectibleId.Hint, false);

		/// <summary>
		/// Both mutable flags start false, so outside debug mode a new instance reads as locked and
		/// not selectable until a caller sets them.
		/// </summary>
		private Collectible(CollectibleId id, bool canSelect = true)
		{
			Id = id;

			CanSelect = canSelect;

			IsSelectable = false;

			_isUnlocked = false;
		}

		/// <summary>
		/// Static, so switching it affects every instance at once; it only changes what the getters
		/// return and never touches the stored fields.
		/// </summary>
		internal static bool IsDebugModeEnabled = false;

		/// <summary>
		/// Assigned only in the constructor, so it acts as a permanent cap on IsSelectable.
		/// </summary>
		private bool CanSelect;

		private bool _isUnlocked;
		public bool IsUnlocked 
		{ 
			get 
			{
				if (IsDebugModeEnabled)
					return true;

				return _isUnlocked;
			}
			set 
			{
				// The value is stored even in debug mode and becomes visible again once debug mode
				// is turned off.
				_isUnlocked = value;
			}
		}

		private bool _isSelectable;
		public bool IsSelectable
		{
			get
			{
				// In debug mode the stored flag is ignored: TutuPig with _isSelectable false reads
				// true, while Coin still reads false.
				if (IsDebugModeEnabled)
					return CanSelect;

				return CanSelect && _isSelectable;
			}
			set
			{
				_isSelectable = value;
			}
		}

		public override string ToString()
		{
			// Reads through the getters, so the text shows debug-adjusted values rather than the
			// stored fields.
			return FormattableString.Invariant($"Collectible: {Id} IsSelectable: {IsSelectable} IsUnlocked: {IsUnlocked}"); // Format only needs to be human-readable
		}
	}
}
