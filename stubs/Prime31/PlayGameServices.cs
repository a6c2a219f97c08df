// Stand-in for the Google Play Games sign-in plug-in: a local player who stays signed in within one data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.StandIn;

namespace Prime31
{
    public class GPGPlayerInfo
    {
        public string playerId, name, avatarUrl;
    }

    public class GPGQuest
    {
        public string questId;
    }

    public class GPGQuestMilestone
    {
        public string questId, rewardData;
    }

    public static class GPGManager
    {
        public static event Action<string> authenticationSucceededEvent;
        public static event Action<string> authenticationFailedEvent;
        public static event Action userSignedOutEvent;
        public static event Action<GPGQuest> questCompletedEvent;
        public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;

        internal static void succeeded(string id) { authenticationSucceededEvent?.Invoke(id); }
        internal static void failed(string error) { authenticationFailedEvent?.Invoke(error); }
        internal static void signedOut() { userSignedOutEvent?.Invoke(); }
        internal static void questCompleted(GPGQuest q) { questCompletedEvent?.Invoke(q); }
        internal static void questClaimed(GPGQuestMilestone m) { questClaimedRewardsForQuestMilestoneEvent?.Invoke(m); }
    }

    public static class PlayGameServices
    {
        static bool signedIn;

        static string playerFile { get { return Path.Combine(Application.persistentDataPath, "signed-in-player"); } }

        static GPGPlayerInfo player
        {
            get
            {
                string id = "p" + BitConverter.ToUInt32(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier)), 0);
                return new GPGPlayerInfo { playerId = id, name = "Player " + id.Substring(1, 4), avatarUrl = "http://api.racing.example/static/avatar.png" };
            }
        }

        public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews) { }

        public static bool isSignedIn() { return signedIn; }

        public static GPGPlayerInfo getLocalPlayerInfo() { return signedIn ? player : null; }

        public static void authenticate()
        {
            Host.log("[SignIn] authenticate");
            Host.later(() =>
            {
                signedIn = true;
                Host.log("[SignIn] signed in: " + player.name);
                File.WriteAllText(playerFile, player.playerId);
                GPGManager.succeeded(player.playerId);
            });
        }

        public static void attemptSilentAuthentication()
        {
            Host.log("[SignIn] silent sign-in attempt");
            Host.later(() =>
            {
                if (File.Exists(playerFile))
                {
                    signedIn = true;
                    Host.log("[SignIn] silent sign-in succeeded: " + player.name);
                    GPGManager.succeeded(player.playerId);
                }
                else
                {
                    Host.log("[SignIn] silent sign-in failed: no player signed in before on this device");
                    GPGManager.failed("not signed in");
                }
            });
        }

        public static void showStateChangedPopup(string questId) { Host.log("[SignIn] quest state popup " + questId); }

        /// <summary>The host's 'signout': the player signs out in the Play Games UI.</summary>
        public static void standInSignOut()
        {
            signedIn = false;
            File.Delete(playerFile);
            Host.later(GPGManager.signedOut);
        }

        /// <summary>The host's 'quest JSON': a quest completed and its milestone claimed, JSON being the reward data.</summary>
        public static void standInClaimQuest(string rewardData)
        {
            Host.later(() =>
            {
                GPGManager.questCompleted(new GPGQuest { questId = "quest" });
                GPGManager.questClaimed(new GPGQuestMilestone { questId = "quest", rewardData = rewardData });
            });
        }
    }

    public static class JsonExtensions
    {
        public static Dictionary<string, object> dictionaryFromJson(this string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
    }
}
