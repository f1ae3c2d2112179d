// Stand-in for Steamworks.NET (SteamAPI, Callback<T>, SteamUserStats, SteamUser, SteamFriends, SteamUtils):
// no Steam client runs here unless the driver SteamAPI.RunClient(name) starts one (the start's --steam NAME).
// Without one, SteamAPI.Init() returns false and the user is not signed in (invalid SteamID, invalid auth
// tickets, no friends). With one, Init() succeeds and NAME is signed in: a valid SteamID, NAME as the persona
// name, and auth tickets issued for that user, which the PlayFab stand-in's LoginWithSteam accepts. Stats,
// achievements and rich presence are kept in this process: what is set is read back, and the calls that Steam
// answers asynchronously queue their callbacks, which are delivered to the handlers made with
// Callback<T>.Create when SteamAPI.RunCallbacks() runs.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool m_initialized;
        // The persona name of the user signed in to the Steam client that runs here; null while none runs.
        internal static string m_personaName;

        // Fails while no Steam client runs, as it does when Steam is not started.
        public static bool Init()
        {
            m_initialized = m_personaName != null;
            return m_initialized;
        }

        // Driver: a Steam client runs with personaName signed in (the start's --steam NAME); null: none runs, as at
        // first. Either way the client starts afresh: no tickets, rich presence, stats, achievements or callbacks.
        public static void RunClient(string personaName)
        {
            m_personaName = personaName;
            m_initialized = false;
            CallbackDispatcher.Clear();
            SteamUser.ForgetTickets();
            SteamFriends.ClearRichPresence();
            SteamUserStats.Clear();
        }

        public static void Shutdown()
        {
            m_initialized = false;
        }

        // Delivers the queued callbacks to their registered handlers, in the order they were queued.
        public static void RunCallbacks()
        {
            CallbackDispatcher.RunCallbacks();
        }
    }

    // The queue of pending callbacks and the handlers registered per callback type.
    internal static class CallbackDispatcher
    {
        private static readonly Queue<object> m_pending = new Queue<object>();
        private static readonly Dictionary<Type, List<Callback>> m_registered = new Dictionary<Type, List<Callback>>();

        internal static void Clear()
        {
            lock (m_pending)
            {
                m_pending.Clear();
            }
            m_registered.Clear();
        }

        internal static void Enqueue(object data)
        {
            lock (m_pending)
            {
                m_pending.Enqueue(data);
            }
        }

        internal static void Register(Callback callback, Type dataType)
        {
            List<Callback> list;
            if (!m_registered.TryGetValue(dataType, out list))
            {
                list = new List<Callback>();
                m_registered[dataType] = list;
            }
            if (!list.Contains(callback))
            {
                list.Add(callback);
            }
        }

        internal static void Unregister(Callback callback, Type dataType)
        {
            List<Callback> list;
            if (m_registered.TryGetValue(dataType, out list))
            {
                list.Remove(callback);
            }
        }

        internal static void RunCallbacks()
        {
            // Only what was queued before this call is delivered; handlers may queue more for the next run.
            object[] batch;
            lock (m_pending)
            {
                batch = m_pending.ToArray();
                m_pending.Clear();
            }

            foreach (object data in batch)
            {
                List<Callback> list;
                if (!m_registered.TryGetValue(data.GetType(), out list))
                {
                    continue;
                }
                foreach (Callback callback in list.ToArray())
                {
                    try
                    {
                        callback.Dispatch(data);
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                    }
                }
            }
        }
    }

    public abstract class Callback
    {
        internal abstract void Dispatch(object data);
    }

    public sealed class Callback<T> : Callback, IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private event DispatchDelegate m_Func;
        private bool m_registered;
        private readonly bool m_isGameServer;

        public Callback(DispatchDelegate func, bool bGameServer = false)
        {
            m_isGameServer = bGameServer;
            Register(func);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func, false);
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }
            if (m_registered)
            {
                Unregister();
            }
            m_Func = func;
            CallbackDispatcher.Register(this, typeof(T));
            m_registered = true;
        }

        public void Unregister()
        {
            CallbackDispatcher.Unregister(this, typeof(T));
            m_registered = false;
        }

        public void Dispose()
        {
            Unregister();
        }

        internal override void Dispatch(object data)
        {
            DispatchDelegate func = m_Func;
            if (func != null)
            {
                func((T)data);
            }
        }
    }

    public static class SteamUtils
    {
        private static AppId_t m_appId = AppId_t.Invalid;

        public static AppId_t GetAppID()
        {
            return m_appId;
        }

        // Driver: the start may name the game's Steam app id (zero by default).
        public static void SetAppID(AppId_t appId)
        {
            m_appId = appId;
        }

        public static uint GetServerRealTime()
        {
            return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }

    public static class SteamUser
    {
        // The tickets issued (as the game sends them: lower-case hex) and the user each was issued for.
        private static readonly Dictionary<string, CSteamID> m_tickets = new Dictionary<string, CSteamID>();
        private static uint m_lastTicket;

        // Without a Steam client nobody is signed in: the id is invalid. The signed-in user's account number is made
        // from the persona name, so that a name keeps its id from run to run.
        public static CSteamID GetSteamID()
        {
            if (SteamAPI.m_personaName == null)
            {
                return CSteamID.Nil;
            }
            uint account = 17;
            foreach (char c in SteamAPI.m_personaName)
            {
                account = account * 31 + c;
            }
            return new CSteamID { m_SteamID = 76561197960265728UL + Math.Max(account, 1u) };
        }

        // Without a Steam client no ticket can be made: the ticket is empty and its handle invalid.
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            byte[] ticket = Guid.NewGuid().ToByteArray();
            if (SteamAPI.m_personaName == null || cbMaxTicket < ticket.Length)
            {
                return HAuthTicket.Invalid;
            }
            Array.Copy(ticket, pTicket, ticket.Length);
            pcbTicket = (uint)ticket.Length;
            m_tickets[BitConverter.ToString(ticket).Replace("-", "").ToLowerInvariant()] = GetSteamID();
            return new HAuthTicket(++m_lastTicket);
        }

        // What Steam's web API AuthenticateUserTicket answers a backend (the PlayFab stand-in): the user that a ticket
        // was issued for, if this client issued it.
        internal static bool AuthenticateUserTicket(string ticketHex, out CSteamID steamId)
        {
            return m_tickets.TryGetValue(ticketHex.ToLowerInvariant(), out steamId);
        }

        internal static void ForgetTickets()
        {
            m_tickets.Clear();
        }
    }

    public static class SteamFriends
    {
        private static readonly Dictionary<string, string> m_richPresence = new Dictionary<string, string>();

        public static string GetPersonaName()
        {
            return SteamAPI.m_personaName ?? "";
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (pchKey == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(pchValue))
            {
                m_richPresence.Remove(pchKey);
            }
            else
            {
                m_richPresence[pchKey] = pchValue;
            }
            return true;
        }

        internal static void ClearRichPresence()
        {
            m_richPresence.Clear();
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }
    }
}
