/*
 * Static helpers: a random 32-hex-digit ID, Unix time in whole seconds, the lowercase hex MD5 of
 * UTF-8 text, the next given weekday, and a coroutine that loads an image by URL and keeps its
 * bytes in a file named by the URL's MD5.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Utilities
{
    public static string uniqueID
    {
        get { return Guid.NewGuid().ToString("N"); }
    }

    public static int currentTimestamp
    {
        get { return (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds; }
    }

    public static string md5(string text)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    /// <summary>
    /// The first date after from that falls on dayOfWeek.
    /// </summary>
    public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek)
    {
        // From a Wednesday (3) to a Monday (1) this gives (1 - 3 + 7) % 7 = 5 days; the same
        // weekday gives 0, which becomes 7, so the result is always one to seven days later.
        int days = ((int)dayOfWeek - (int)from.DayOfWeek + 7) % 7;
        return from.AddDays(days == 0 ? 7 : days);
    }

    /// <summary>
    /// Downloads the image once and keeps it under persistentDataPath; later calls read the kept file.
    /// </summary>
    public static void loadImageWithCache(string url, MonoBehaviour owner, Action<Texture2D> callback)
    {
        owner.StartCoroutine(loadImageWithCacheEnumerator(url, callback));
    }

    static IEnumerator loadImageWithCacheEnumerator(string url, Action<Texture2D> callback)
    {
        string path = Path.Combine(Application.persistentDataPath, md5(url));
        bool cached = File.Exists(path);

        WWW www = new WWW(cached ? "file://" + path : url);
        yield return www;

        // On a failed load the callback gets null and nothing is written to the cache file.
        if (www.error != null)
        {
            callback(null);
            yield break;
        }

        if (!cached)
            File.WriteAllBytes(path, www.bytes);

        callback(www.texture);
    }
}
