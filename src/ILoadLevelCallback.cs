using System.Collections;

// Told by WaitForLoadLevel when its level is loaded; StartLoad then creates what the level needs,
// and GetLoadProgress (0..1) is shown on the loading screen meanwhile.
public interface ILoadLevelCallback
{
	IEnumerator StartLoad(string name, JsonTree ps);

	float GetLoadProgress();
}
