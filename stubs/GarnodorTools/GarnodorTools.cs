// Stand-in for the maker's native tools (analytics, local notifications, push, sharing and their manager's events).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.StandIn;

public static class GarnodorManager
{
    public static event Action<string> pushNotificationReceivedEvent;
    public static event Action<string> pushRegistrationCompleteEvent;
    public static event Action<string> referrerReceivedEvent;

    internal static void registered(string token) { pushRegistrationCompleteEvent?.Invoke(token); }

    /// <summary>The host's 'push JSON': a push notification with that data arrives.</summary>
    public static void standInPush(string json) { Host.later(() => pushNotificationReceivedEvent?.Invoke(json)); }

    /// <summary>The host's 'referrer TEXT': the install referrer arrives.</summary>
    public static void standInReferrer(string referrer) { Host.later(() => referrerReceivedEvent?.Invoke(referrer)); }
}

namespace GarnodorTools
{
    public class Analytics
    {
        public Analytics(string trackingId, string appName, string appVersion, bool dispatch, string flurryKeyIOS, string flurryKeyAndroid)
        {
            Host.log("[Analytics] created for " + appName + " " + appVersion);
        }

        public void LogEvent(string category, string action, string label) { Host.log("[Analytics] event " + category + " / " + action + " / " + label); }
        public void LogScreen(string screen) { Host.log("[Analytics] screen " + screen); }

        public void LogItem(string transactionId, string category, double price, string currency, string name, string sku)
        {
            Host.log("[Analytics] item " + transactionId + " " + category + " " + name + " " + sku + " " + price.ToString("0.00") + " " + currency);
        }
    }

    /// <summary>The device's scheduled local notifications, kept in the data folder as the system keeps them.</summary>
    public static class Notification
    {
        public class Scheduled
        {
            public int id, seconds;
            public string title, text, tag;
        }

        class Store
        {
            public int lastId;
            public List<Scheduled> scheduled = new List<Scheduled>();
        }

        static string file { get { return Path.Combine(Application.persistentDataPath, "notifications.json"); } }
        static Store read() { return File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) : new Store(); }

        public static List<Scheduled> scheduled { get { return read().scheduled; } }

        public static int scheduleNotification(int seconds, string title, string text, string ticker, string tag, string icon, string extraData, int repeatSeconds)
        {
            Store store = read();
            Scheduled n = new Scheduled { id = ++store.lastId, seconds = seconds, title = title, text = text, tag = tag };
            store.scheduled.Add(n);
            File.WriteAllText(file, JsonConvert.SerializeObject(store));
            Host.log("[Notification] scheduled " + n.id + " in " + seconds + " s: " + title + " - " + text);
            return n.id;
        }

        public static void cancelNotification(int id)
        {
            Store store = read();
            if (store.scheduled.RemoveAll(n => n.id == id) > 0) Host.log("[Notification] cancelled " + id);
            File.WriteAllText(file, JsonConvert.SerializeObject(store));
        }
    }

    public static class Push
    {
        public static void init()
        {
            Host.log("[Push] registering");
            string token = "token-" + Guid.NewGuid().ToString("N");
            Host.later(() =>
            {
                Host.log("[Push] registered, token " + token);
                GarnodorManager.registered(token);
            });
        }
    }

    public static class Sharing
    {
        static HashSet<string> installedApps;
        static HashSet<string> installed { get { return installedApps ?? (installedApps = new HashSet<string>()); } }

        public static bool IsAppInstalled(string package) { return installed.Contains(package); }
        public static void LaunchApp(string package) { Host.log("[Sharing] launch " + package); }
        public static void PlusOne(string url) { Host.log("[Sharing] +1 " + url); }
        public static void EmailInvite(string subject, string text) { Host.log("[Sharing] email invite: " + subject + " / " + text); }

        /// <summary>The host's 'install PACKAGE': the app is installed on the device.</summary>
        public static void standInInstall(string package) { installed.Add(package); }
    }
}
