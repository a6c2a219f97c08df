// Stand-in for the Heyzap ads plug-in: fetched ads become available on a later frame; showing one tells its listener.
using System.Collections.Generic;
using UnityEngine.StandIn;

public static class HeyzapAds
{
    public const int FLAG_NO_OPTIONS = 0;
    /// <summary>
    /// The publisher ID and options are ignored and only a log line is written, while the real
    /// HeyzapAds.start initializes the ad SDK with that publisher ID.
    /// </summary>
    public static void start(string publisherId, int options) { Host.log("[Ads] started"); }
}

/// <summary>One ad format: its fetched tags and its listener.</summary>
internal class AdFormat
{
    readonly string kind;
    readonly HashSet<string> available = new HashSet<string>();
    internal System.Action<string, string> listener;

    internal AdFormat(string kind) { this.kind = kind; }

    internal void tell(string state, string tag)
    {
        listener?.Invoke(state, tag);
    }

    internal void fetch(string tag)
    {
        Host.log("[Ads] fetch " + kind + " " + tag);
        Host.later(() => available.Add(tag));
    }

    internal bool isAvailable(string tag) { return available.Contains(tag); }

    internal void show(string tag)
    {
        if (!available.Remove(tag)) return;
        Host.log("[Ads] show " + kind + " " + tag);
        Host.later(() =>
        {
            tell("show", tag);
            Host.later(() =>
            {
                // An incentivized ad here always reports incentivized_result_complete; the real
                // plug-in can also report incentivized_result_incomplete when the ad is not
                // finished.
                if (kind == "incentivized") tell("incentivized_result_complete", tag);
                tell("hide", tag);
            });
        });
    }
}

public static class HZBannerAd
{
    public delegate void AdDisplayListener(string state, string tag);
    public const string POSITION_BOTTOM = "bottom";
    static AdFormat unit;
    internal static AdFormat format { get { return unit ?? (unit = new AdFormat("banner")); } }
    public static void setDisplayListener(AdDisplayListener listener) { format.listener = (s, t) => listener(s, t); }
    public static void show(string position) { Host.log("[Ads] banner shown at " + position); }
    public static void hide() { Host.log("[Ads] banner hidden"); }
}

public static class HZInterstitialAd
{
    public delegate void AdDisplayListener(string state, string tag);
    static AdFormat unit;
    internal static AdFormat format { get { return unit ?? (unit = new AdFormat("interstitial")); } }
    public static void setDisplayListener(AdDisplayListener listener) { format.listener = (s, t) => listener(s, t); }
    public static void fetch(string tag) { format.fetch(tag); }
    public static bool isAvailable(string tag) { return format.isAvailable(tag); }
    public static void show(string tag) { format.show(tag); }
}

public static class HZIncentivizedAd
{
    public delegate void AdDisplayListener(string state, string tag);
    static AdFormat unit;
    internal static AdFormat format { get { return unit ?? (unit = new AdFormat("incentivized")); } }
    public static void setDisplayListener(AdDisplayListener listener) { format.listener = (s, t) => listener(s, t); }
    public static void fetch(string tag) { format.fetch(tag); }
    public static bool isAvailable(string tag) { return format.isAvailable(tag); }
    public static void show(string tag) { format.show(tag); }
}

public static class HeyzapStandIn
{
    /// <summary>The host's 'adclick banner|interstitial': the player taps the shown ad.</summary>
    public static void click(string kind)
    {
        Host.later(() => (kind == "banner" ? HZBannerAd.format : HZInterstitialAd.format).tell("click", "default"));
    }
}
