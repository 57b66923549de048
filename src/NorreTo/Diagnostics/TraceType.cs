namespace NorreTo.Diagnostics
{
	/// <summary>
	/// Defines the trace tags of the trace entry types.
	/// </summary>
	public static class TraceType
	{
		public const uint SoundEffect = 0x00000100;
		public const uint Exception = 0x00000200;
	}
}
