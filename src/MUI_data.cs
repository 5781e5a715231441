public class MUI_data
{
	// The UI scale; 1 until MUI_setup_Scaler sets it.
	public static float scale = 1.0f;
}
