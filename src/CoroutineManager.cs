using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines on a host object that stays active across scenes, for callers whose own object
/// is not active yet.
/// </summary>
public static class CoroutineManager
{
    private class Host : MonoBehaviour
    {
    }

    private static Host _host;

    public static Coroutine Start(IEnumerator routine)
    {
        if (_host == null)
        {
            var go = new GameObject("CoroutineManager");
            Object.DontDestroyOnLoad(go);
            _host = go.AddComponent<Host>();
        }

        return _host.StartCoroutine(routine);
    }
}
