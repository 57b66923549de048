namespace NorreTo.Diagnostics
{
	/// <summary>
	/// Maps trace categories to trace tags.
	/// </summary>
	public sealed class TraceFilter
	{
		public static readonly TraceFilter Instance = new TraceFilter();

		private TraceFilter()
		{
		}

		/// <summary>
		/// Gets the trace tag of the specified categories (FNV-1a hash of their names).
		/// </summary>
		public uint GetFilterId(params string[] categories)
		{
			uint hash = 2166136261;
			foreach (var category in categories)
			{
				foreach (char c in category)
				{
					hash = (hash ^ c) * 16777619;
				}

				hash = (hash ^ '/') * 16777619;
			}

			return hash;
		}
	}
}
