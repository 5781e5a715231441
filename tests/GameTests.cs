using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine stand-in and the stores keep static state, as the engine does: one test at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class GameTests
{
	public GameTests ()
	{
		Engine.LoadScene ();
	}

	[Fact]
	public void AcidHurtsTheMonsterInRangeOncePerHalfSecond ()
	{
		var monster = new GameObject ("Monster").AddComponent<MonsterScript> ();
		new GameObject ("Acid").AddComponent<Acid> ().transform.position = new Vector3 (2, 0, 0);
		// This acid sits 3 units away, and the assertions expect it to do no damage.
		new GameObject ("Far acid").AddComponent<Acid> ().transform.position = new Vector3 (0, 3, 0);
		Engine.Run (0.49f);
		Assert.Equal (100, monster.health);
		// At 1.49 s of simulated time the test expects exactly two hits, one for each half second
		// elapsed.
		Engine.Run (1);
		Assert.Equal (100 - 2 * monster.acidDamage, monster.health);
	}

	static GameObject NewUI (int screenHeight, bool updateOnAwake)
	{
		Screen.height = screenHeight;
		Screen.dpi = 264;
		// MUI_data.scale is static, so it is reset before each scaler test.
		MUI_data.scale = 1;
		var ui = new GameObject ("UI");
		ui.AddComponent<MUI_setup_Scaler> ().updateOnAwake = updateOnAwake;
		ui.transform.localScale = new Vector3 (2, 2, 2);
		// 0.01 s is a single 1/32 s frame, which is enough for Awake, Start and one Update.
		Engine.Run (0.01f);
		return ui;
	}

	[Fact]
	public void ScalerOnALargeScreenScalesOnceFromTheFirstScale ()
	{
		var ui = NewUI (2048, true);
		Assert.Equal (0.6f, MUI_data.scale, 4);
		// Worked case: the scale goes from 1 to 0.6, so localScale goes from 2 to 2 × 0.6 = 1.2,
		// and calling UpdateScale again leaves it at 1.2.
		Assert.Equal (1.2f, ui.transform.localScale.x, 4);
		ui.GetComponent<MUI_setup_Scaler> ().UpdateScale ();
		Assert.Equal (1.2f, ui.transform.localScale.x, 4);
	}

	[Fact]
	public void ScalerOnASmallScreenChangesNothing ()
	{
		var ui = NewUI (600, true);
		Assert.Equal (1, MUI_data.scale);
		Assert.Equal (new Vector3 (2, 2, 2), ui.transform.localScale);
	}

	[Fact]
	public void ScalerNotUpdatingOnAwakeScalesAtStart ()
	{
		var ui = NewUI (2048, false);
		Assert.Equal (1.2f, ui.transform.localScale.x, 4);
	}

	[Fact]
	public void AndroidVersionIsReadOnceThenCached ()
	{
		AndroidJavaClass.device["android.os.Build$VERSION"] = new Dictionary<string, object> { { "SDK_INT", 30 } };
		Assert.Equal (30, Platform.GetAndroidVersion ());
		AndroidJavaClass.device["android.os.Build$VERSION"]["SDK_INT"] = 33;
		Assert.Equal (30, Platform.GetAndroidVersion ());
	}
}
