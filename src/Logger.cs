using UnityEngine;

/// <summary>
/// Kept on the PluginManager object for the whole run: sends the game's errors and exceptions to the
/// web server (/api/post_log), one at a time, so that a failed send's own error is not sent again.
/// </summary>
public class Logger : MonoBehaviour
{
	bool sending;

	void Awake()
	{
		Application.RegisterLogCallback(OnLog);
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		if ((type != LogType.Error && type != LogType.Exception) || sending || WebClient.Instance == null)
			return;
		CharacterData data = WebClient.Instance.CharacterData;
		sending = true;
		WebClient.SendLogError(data != null ? data.ProfileInfo.Id : 0, condition + "\n" + stackTrace, ok => sending = false);
	}
}
