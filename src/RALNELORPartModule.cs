namespace Blueshift
{
	/// <summary>
	/// Base class of the plug-in's part modules.
	/// </summary>
	public class RALNELORPartModule : PartModule
	{
	}
}
