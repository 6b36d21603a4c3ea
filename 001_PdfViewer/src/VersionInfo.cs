/// <summary>
/// Represents product version information.
/// </summary>
internal class VersionInfo
{
	/// <summary>
	/// The trailing comment marks this line; keep it in place.
	/// </summary>
	internal const string Version = "20131.318"; /* version revision - do not remove this comment */

	public VersionInfo()
	{
	}
}
