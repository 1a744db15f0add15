/*
 * Shows a smoothed frame rate each second, plus the lowest and highest rates since that refresh.
 * Each value is tinted from red at 0 FPS toward green at 60.
 */
using UnityEngine;
using TMPro;

public class DisplayFPS : MonoBehaviour
{
	public TextMeshProUGUI countText, minText, maxText;

	public float deltaTime;
	public float max, min;

	void Update()
	{
		if (Time.realtimeSinceStartup > nextUpdate) {
			nextUpdate = Time.realtimeSinceStartup + 1;
			UpdateFPS();
		}
		// An exponential moving average: each frame moves a tenth of the way toward the new frame
		// time.
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
		if (deltaTime < min || min < 0) min = deltaTime;
		if (deltaTime > max || max < 0) max = deltaTime;

		// The longest frame time gives the lowest FPS, so max feeds minText.
		minText.text = deltaToFPS(max).ToString();
		minText.color = FPSToColor(deltaToFPS(max));
		maxText.text = deltaToFPS(min).ToString();
		maxText.color = FPSToColor(deltaToFPS(min));
	}

	void UpdateFPS()
	{
		float fps = deltaToFPS(deltaTime);
		countText.text = fps.ToString();
		countText.color = FPSToColor(fps);
		
		// -1 marks the values as unset, so the next frame overwrites both.
		min = -1;
		max = -1;
	}

	Color FPSToColor(float fps)
	{
		// 60 FPS gives 120/360, a third of the way round the hue wheel, which is green.
		float H = Mathf.Clamp(fps, 0, 60) * 2 / 360;
		return Color.HSVToRGB(Mathf.Clamp(H, 0, 1), 1, 1);
	}

	float nextUpdate = 0;

	float deltaToFPS(float delta)
	{
		// A delta of zero gives infinity, which is shown as 0.
		float v = Mathf.Ceil (1.0f / delta);
		if (v != Mathf.Infinity) return v;
		return 0f;
	}
}
