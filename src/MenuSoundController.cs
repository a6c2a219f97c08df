/*
 * Plays menu sounds from pools: Awake gives each AudioPool one AudioSource on this object per
 * clip, and playFromPool calls play on every pool of the asked type.
 */
using UnityEngine;

public enum AudioType { UI_CLICK, UI_PURCHASE }

public class MenuSoundController : MonoBehaviour
{
    public AudioPool[] pools;

    static MenuSoundController _instance;

    public static MenuSoundController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MenuSoundController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Gives each pool one source per clip.
    /// </summary>
    void Awake()
    {
        foreach (AudioPool pool in pools)
        {
            pool.length = pool.clips.Length;
            pool.sources = new AudioSource[pool.length];
            for (int i = 0; i < pool.length; i++)
            {
                pool.sources[i] = gameObject.AddComponent<AudioSource>();
                pool.sources[i].clip = pool.clips[i];
            }
        }
    }

    public void playFromPool(AudioType type)
    {
        // The loop does not stop at a match, so every pool of that type plays, and nothing plays
        // if no pool has that type.
        foreach (AudioPool pool in pools)
            if (pool.type == type)
                pool.play();
    }
}
