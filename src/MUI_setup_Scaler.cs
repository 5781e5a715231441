/*
 * Shrinks this object on physically tall screens: UpdateScale turns MUI_Screen.height and
 * Screen.dpi into millimetres, clamps that to 40–150, and at 90 mm or more sets the scale to the
 * captured original scale times 90 over that height, also storing the factor in MUI_data.scale.
 * Awake or Start runs it once, chosen by updateOnAwake.
 */
using UnityEngine;

public class MUI_setup_Scaler : MonoBehaviour
{
	const float maxScreenHeightInMM = 90.0f;
	/// <summary>
	/// Zero means the original scale is not captured yet, so a real zero scale is re-read on each
	/// call.
	/// </summary>
	Vector3 myScale = Vector3.zero;
	public bool updateOnAwake = true;

	public class TestResolutionConfig
	{
		public TestResolutionConfig ()
		{
		}

		public TestResolutionConfig (int _width, int _height, int _dpi, bool _PC, string _screenshotName)
		{
			width = _width;
			height = _height;
			dpi = _dpi;
			PC = _PC;
			screenshotName = _screenshotName;
		}

		public int width;
		public int height;
		public int dpi;
		public bool PC;
		public string screenshotName;
	}

	//Test resolutions to take screenshots

	public static TestResolutionConfig[] testResolutions = new TestResolutionConfig[]
	{
		new TestResolutionConfig (2208, 1242, 401, false, "iOS_5.5-Inch"),			// iPhone 6S Plus
		new TestResolutionConfig (2732, 2048, 264, false, "iOS_12.9-Inch"),			// iPad Pro
	};

	public static int currTestResolutionsIndex = -1;
	public static bool currTestMobileDpi = false;



	void Awake ()
	{
		if (myScale == Vector3.zero) {
			myScale = transform.localScale;
			if (updateOnAwake)
				UpdateScale ();
		}
	}

	void Start ()
	{
		if (!updateOnAwake)
			UpdateScale ();
	}

	public void UpdateScale ()
	{
		if (myScale == Vector3.zero)
			myScale = transform.localScale;

		// With height 1242 at 401 dpi this gives about 78.7 mm, below 90, so the scale is left
		// unchanged.
		float screenHeightInMM = Mathf.Clamp (25.4f * MUI_Screen.height / Screen.dpi, 40.0f, 150.0f);

		if (screenHeightInMM >= maxScreenHeightInMM) {
			// At 150 mm, scale is 90/150 = 0.6.
			float scale = maxScreenHeightInMM / screenHeightInMM;
			MUI_data.scale = scale;
			transform.localScale = scale * myScale;
		}
	}
}
