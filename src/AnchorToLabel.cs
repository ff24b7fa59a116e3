using UnityEngine;

/// <summary>
/// Helper class is needed to set active button with different label length
/// </summary>

[RequireComponent(typeof(UIRect))]
[ExecuteInEditMode]
public class AnchorToLabel : MonoBehaviour
{
	public UILabel Label;
	public float Offset;

	private UIRect rect;
	private int mUpdateFrame = -1;

	private void Awake()
	{
		rect = GetComponent<UIRect>();
	}

	private void Update()
	{
		if (rect == null || Label == null)
			return;

		var frame = Time.frameCount;

		// We don't want to update every frame, only when there is a reason to
		if (mUpdateFrame == frame)
			return;

		mUpdateFrame = frame;

		// Measuring uses NGUIText's shared state, so the scale goes first: size 24 on a default of
		// 32 gives 0.75.
		NGUIText.fontScale = (Label.fontSize * 1f) / Label.defaultFontSize;
		var printedSize = NGUIText.CalculatePrintedSize(Label.text);
		switch (Label.alignment)
		{
			case NGUIText.Alignment.Left:
				rect.leftAnchor.Set(0, Label.printedSize.x + Offset);
				break;
			case NGUIText.Alignment.Right:
				rect.rightAnchor.Set(1f, -Label.printedSize.x + Offset);
				break;
			// Other alignments leave the anchors untouched.
			default:
				return;
		}
		rect.UpdateAnchors();
	}
}
