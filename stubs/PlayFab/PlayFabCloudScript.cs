// Stand-in for the title's CloudScript on the PlayFab service: the backend handlers that the game calls through
// ExecuteCloudScript, doing their work on the in-process service (PlayFabLocalService) as the server API would.
// Each answers {"response": {"data", "error", "errorCode"}}, the shape the callers unwrap; a refused request is an
// answer with error set and its code, not a failed call.
//   inviteFriend {invitedPlayfabID}   both players get each other on their friends lists, tagged InviteSent on the
//                                     inviter's entry and InviteRequested on the invited player's
//   acceptInvite {invitedPlayfabID}   the invite the player received becomes a friendship: both entries Friended
//   unFriend {invitedPlayfabID}       a friendship, or a sent or received invite, goes from both lists
//   getStatus {friendPlayFabId}       data: a friend's "status" user data (what FriendsManager.SetStatus wrote)
//   updateStat {statName, statValue}  adds the value to the player's statistic (the weekly boards sum it)
//   getPrizes {ID}                    data: the player's "prizes" user data
//   setPrizes {ID, Prizes}            writes the player's "prizes" user data (null removes it)
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    internal static class PlayFabCloudScript
    {
        private const string TagFriended = "Friended";
        private const string TagInviteSent = "InviteSent";
        private const string TagInviteRequested = "InviteRequested";

        private delegate JsonObject Handler(PlayFabLocalService.Player caller, JObject args);

        private static readonly Dictionary<string, Handler> s_handlers = new Dictionary<string, Handler>
        {
            { "inviteFriend", _inviteFriend },
            { "acceptInvite", _acceptInvite },
            { "unFriend", _unFriend },
            { "getStatus", _getStatus },
            { "updateStat", _updateStat },
            { "getPrizes", _getPrizes },
            { "setPrizes", _setPrizes },
        };

        // Runs the named handler for the caller with the request's parameter object; false when there is none.
        public static bool Run(string functionName, PlayFabLocalService.Player caller, object parameter, out object result)
        {
            Handler handler;
            result = null;
            if (functionName == null || !s_handlers.TryGetValue(functionName, out handler))
            {
                return false;
            }
            JObject args = parameter != null ? JObject.FromObject(parameter) : new JObject();
            result = new JsonObject { { "response", handler(caller, args) } };
            return true;
        }

        private static JsonObject _inviteFriend(PlayFabLocalService.Player caller, JObject args)
        {
            PlayFabLocalService.Player invited = PlayFabLocalService.FindById((string)args["invitedPlayfabID"]);
            if (invited == null || invited == caller)
            {
                return _refused("AccountNotFound");
            }
            if (caller.Friends.ContainsKey(invited.Id))
            {
                return _refused("AlreadyOnFriendsList");
            }
            caller.Friends[invited.Id] = new List<string> { TagInviteSent };
            invited.Friends[caller.Id] = new List<string> { TagInviteRequested };
            return _answer(null);
        }

        private static JsonObject _acceptInvite(PlayFabLocalService.Player caller, JObject args)
        {
            PlayFabLocalService.Player inviter = PlayFabLocalService.FindById((string)args["invitedPlayfabID"]);
            List<string> tags;
            if (inviter == null || !caller.Friends.TryGetValue(inviter.Id, out tags) || !tags.Contains(TagInviteRequested))
            {
                return _refused("NoInviteFromPlayer");
            }
            caller.Friends[inviter.Id] = new List<string> { TagFriended };
            inviter.Friends[caller.Id] = new List<string> { TagFriended };
            return _answer(null);
        }

        private static JsonObject _unFriend(PlayFabLocalService.Player caller, JObject args)
        {
            string other = (string)args["invitedPlayfabID"];
            if (other == null || !caller.Friends.Remove(other))
            {
                return _refused("NotOnFriendsList");
            }
            PlayFabLocalService.Player friend = PlayFabLocalService.FindById(other);
            if (friend != null)
            {
                friend.Friends.Remove(caller.Id);
            }
            return _answer(null);
        }

        private static JsonObject _getStatus(PlayFabLocalService.Player caller, JObject args)
        {
            PlayFabLocalService.Player friend = PlayFabLocalService.FindById((string)args["friendPlayFabId"]);
            if (friend == null || !caller.Friends.ContainsKey(friend.Id))
            {
                return _refused("NotOnFriendsList");
            }
            return _answer(_userData(friend, "status"));
        }

        private static JsonObject _updateStat(PlayFabLocalService.Player caller, JObject args)
        {
            string name = (string)args["statName"];
            JToken value = args["statValue"];
            if (string.IsNullOrEmpty(name) || value == null || value.Type != JTokenType.Integer)
            {
                return _refused("InvalidParams");
            }
            PlayFabLocalService.Statistic statistic = PlayFabLocalService.GetOrCreateStatistic(name);
            PlayFabLocalService.StatisticEntry entry;
            int current = statistic.Versions[statistic.CurrentVersion].TryGetValue(caller.Id, out entry) ? entry.Value : 0;
            PlayFabLocalService.SetStatistic(name, caller.Id, current + (int)value);
            return _answer(null);
        }

        private static JsonObject _getPrizes(PlayFabLocalService.Player caller, JObject args)
        {
            PlayFabLocalService.Player player = PlayFabLocalService.FindById((string)args["ID"]);
            return player == null ? _refused("AccountNotFound") : _answer(_userData(player, "prizes"));
        }

        private static JsonObject _setPrizes(PlayFabLocalService.Player caller, JObject args)
        {
            PlayFabLocalService.Player player = PlayFabLocalService.FindById((string)args["ID"]);
            if (player == null)
            {
                return _refused("AccountNotFound");
            }
            string prizes = (string)args["Prizes"];
            if (prizes == null)
            {
                player.Data.Remove("prizes");
            }
            else
            {
                player.Data["prizes"] = new UserDataRecord { Value = prizes, LastUpdated = DateTime.UtcNow, Permission = UserDataPermission.Private };
            }
            player.DataVersion++;
            return _answer(null);
        }

        private static string _userData(PlayFabLocalService.Player player, string key)
        {
            UserDataRecord record;
            return player.Data.TryGetValue(key, out record) ? record.Value : null;
        }

        private static JsonObject _answer(string data)
        {
            return new JsonObject { { "data", data }, { "error", false }, { "errorCode", null } };
        }

        private static JsonObject _refused(string errorCode)
        {
            return new JsonObject { { "data", null }, { "error", true }, { "errorCode", errorCode } };
        }
    }
}
