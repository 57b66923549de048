namespace NorreTo.Diagnostics
{
	/// <summary>
	/// Defines the trace tags of the trace levels.
	/// </summary>
	public static class TraceLevel
	{
		public const uint Trace = 0x00000010;
	}
}
