// a structure holding four numbers
// so that we can return them from functions
internal struct ABCDStruct
{
	/// <summary>
	/// Fields are unsigned 32-bit; arithmetic on them wraps.
	/// </summary>
	public uint First;
	public uint Second;
	public uint Third;
	public uint Fourth;
}
