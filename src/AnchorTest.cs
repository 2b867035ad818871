using UnityEngine;


/// <summary>
/// Very simplified anchor script. It can leverage being executed in edit mode.
/// </summary>
[ExecuteInEditMode]
public class AnchorTest : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center
	}

	public Side side = Side.Center;

    public Vector3 relativeOffset = Vector3.zero;

	public Camera uiCamera;

	Transform mTrans;

	void Awake() { mTrans = transform; }

	void Update()
	{
		// ExecuteInEditMode makes this run in the editor as well as at play time.
		if (uiCamera != null)
		{
			// Since the screen can be of different than expected size, we want to convert
			// min/max coordinates into view space using camera's current view rectangle
			Rect rect = uiCamera.pixelRect;
			// The centre is the starting point. For non-centre sides, x and y are replaced by the
			// matching edge of the pixel rect.
			float cx = (rect.xMin + rect.xMax) * 0.5f;
			float cy = (rect.yMin + rect.yMax) * 0.5f;

			float relativeZOffset = relativeOffset.z;
			// Center the anchor on the script
			Vector3 v0 = new Vector3(cx, cy, relativeZOffset);

			// Adjust the position given the new anchor
			if (side != Side.Center) 
			{
				if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) { v0.x = rect.xMax; }
				else if (side == Side.Top || side == Side.Center || side == Side.Bottom) { v0.x = cx; }
				else { v0.x = rect.xMin; }
				
				if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft) { v0.y = rect.yMax; }
				else if (side == Side.Left || side == Side.Center || side == Side.Right) { v0.y = cy; }
				else { v0.y = rect.yMin; }
			}
			
			float width = rect.width;
			float height = rect.height;

			// Offsets are fractions of the camera's pixel size, so x 0.1 on a 1080-pixel-wide view
			// moves the anchor 108 pixels.
			v0.x += relativeOffset.x * width;
			v0.y += relativeOffset.y * height;

			// Round the units per pixel to be in integer value
			if (uiCamera.orthographic)
			{
				// This here is the entire magic, folks.
				v0.x = Mathf.RoundToInt(v0.x);
				v0.y = Mathf.RoundToInt(v0.y);
			}

			// The z of the screen point is the distance from the camera in world units, which is
			// why relativeOffset.z is used as v0's z above.
			v0 = uiCamera.ScreenToWorldPoint(v0);
			v0.z = mTrans.position.z;        // because ortho camera will return world Z = 0
			 // we ignore it and keep the z position as it was

			// Automatically update the position unless it's the correct one already
			if (mTrans.position != v0) mTrans.position = v0;
		}
	}
}
