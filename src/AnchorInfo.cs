using System;
using UnityEngine;

/// <summary>
/// Struct that contains the anchors of an object
/// </summary>
[Serializable]
public struct AnchorInfo
{
	/// <summary>
	/// Left Anchor
	/// </summary>
	public float left;
	/// <summary>
	/// Right Anchor
	/// </summary>
	public float right;
	/// <summary>
	/// Top Anchor
	/// </summary>
	public float top;
	/// <summary>
	/// Bottom Anchor
	/// </summary>
	public float bottom;

	/// <summary>
	/// Constructor of AnchorInfo struct
	/// </summary>
	/// <param name="initialLeft">Left Anchor</param>
	/// <param name="initialRight">Right Anchor</param>
	/// <param name="initialTop">Top Anchor</param>
	/// <param name="initialBottom">Bottom Anchor</param>
	public AnchorInfo(float initialLeft, float initialRight, float initialTop, float initialBottom)
	{
		// Values are stored as given, with no range or order check, so left may exceed right. A
		// default-constructed instance has every anchor at zero instead of going through this
		// constructor.
		left = initialLeft;
		right = initialRight;
		top = initialTop;
		bottom = initialBottom;
	}
}
