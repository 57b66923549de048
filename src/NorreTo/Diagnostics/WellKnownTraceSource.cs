namespace NorreTo.Diagnostics
{
	/// <summary>
	/// Defines the trace tags of the well-known trace sources.
	/// </summary>
	public static class WellKnownTraceSource
	{
		public const uint Debug = 0x00000001;
		public const uint Info = 0x00000002;
	}
}
