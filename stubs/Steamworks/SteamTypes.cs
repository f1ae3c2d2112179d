// Stand-in for Steamworks.NET (value types, enums and callback structs): the ids, handles and results that
// the game passes around.
using System;

namespace Steamworks
{
    /// <summary>
    /// Only some of Steamworks.NET's EResult values, with their real numbers; codes such as 17 or
    /// 18 have no member here.
    /// </summary>
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3,
        k_EResultInvalidPassword = 5,
        k_EResultLoggedInElsewhere = 6,
        k_EResultInvalidProtocolVer = 7,
        k_EResultInvalidParam = 8,
        k_EResultFileNotFound = 9,
        k_EResultBusy = 10,
        k_EResultInvalidState = 11,
        k_EResultAccessDenied = 15,
        k_EResultTimeout = 16,
        k_EResultNotLoggedOn = 21,
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagNone = 0x00,
        k_EFriendFlagBlocked = 0x01,
        k_EFriendFlagFriendshipRequested = 0x02,
        k_EFriendFlagImmediate = 0x04,
        k_EFriendFlagClanMember = 0x08,
        k_EFriendFlagOnGameServer = 0x10,
        k_EFriendFlagRequestingFriendship = 0x80,
        k_EFriendFlagRequestingInfo = 0x100,
        k_EFriendFlagIgnored = 0x200,
        k_EFriendFlagIgnoredFriend = 0x400,
        k_EFriendFlagChatMember = 0x1000,
        k_EFriendFlagAll = 0xFFFF,
    }

    /// <summary>
    /// No == or != operators and no uint casts, unlike Steamworks.NET's AppId_t; compare with
    /// Equals.
    /// </summary>
    public struct AppId_t : IEquatable<AppId_t>
    {
        public static readonly AppId_t Invalid = new AppId_t(0);

        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public bool Equals(AppId_t other)
        {
            return m_AppId == other.m_AppId;
        }

        public override bool Equals(object other)
        {
            return other is AppId_t && Equals((AppId_t)other);
        }

        public override int GetHashCode()
        {
            return m_AppId.GetHashCode();
        }

        public override string ToString()
        {
            return m_AppId.ToString();
        }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        // An id is valid when it names an account: a non-zero account number.
        public bool IsValid()
        {
            // Only the low 32 bits are tested. An id of 5, whose account type and universe bits
            // are zero, is valid here, but Steamworks.NET's IsValid rejects it for its invalid
            // account type.
            return (m_SteamID & 0xFFFFFFFFUL) != 0;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID && Equals((CSteamID)other);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId & 0xFFFFFFUL;
        }

        public static explicit operator ulong(CGameID that)
        {
            return that.m_GameID;
        }

        public bool Equals(CGameID other)
        {
            return m_GameID == other.m_GameID;
        }

        public override bool Equals(object other)
        {
            return other is CGameID && Equals((CGameID)other);
        }

        public override int GetHashCode()
        {
            return m_GameID.GetHashCode();
        }

        public override string ToString()
        {
            return m_GameID.ToString();
        }
    }

    public struct HAuthTicket : IEquatable<HAuthTicket>
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }

        public bool Equals(HAuthTicket other)
        {
            return m_HAuthTicket == other.m_HAuthTicket;
        }

        public override bool Equals(object other)
        {
            return other is HAuthTicket && Equals((HAuthTicket)other);
        }

        public override int GetHashCode()
        {
            return m_HAuthTicket.GetHashCode();
        }

        public override string ToString()
        {
            return m_HAuthTicket.ToString();
        }
    }

    // Callback data: sent after SteamUserStats.RequestCurrentStats().
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    // Callback data: sent after SteamUserStats.StoreStats().
    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    // Callback data: sent after SteamUserStats.StoreStats() for each achievement set since the last store.
    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public bool m_bGroupAchievement;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }
}
