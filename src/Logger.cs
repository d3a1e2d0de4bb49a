using UnityEngine;

/// <summary>
/// Kept on the PluginManager object for the whole run; the engine's own log does the logging.
/// </summary>
public class Logger : MonoBehaviour
{
}
