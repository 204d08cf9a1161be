using UnityEngine;

namespace Blueshift
{
	/// <summary>
	/// A part's highlight type and colour as they were before a power highlighted it. The default
	/// value has no part, so restoring it does nothing.
	/// </summary>
	internal struct GraviticsPartHighlight
	{
		public Part highlightedPart;
		public Part.HighlightType highlightType;
		public Color highlightColor;
	}
}
