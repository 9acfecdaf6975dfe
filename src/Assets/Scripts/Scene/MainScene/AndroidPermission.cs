// The Android permissions the game asks UniAndroidPermission for.
public enum AndroidPermission
{
	WRITE_EXTERNAL_STORAGE
}
