/*
 * Logs the player in to PlayFab and reports the result through a promise and through static fields
 * the whole program shares. Authenticate does one of three things. It resolves at once from a
 * cached or offline ID, or it picks a backend title ID and logs in with a Steam ticket or a custom
 * ID, or, when PlayFab is ignored, it makes a local random ID. CanRetryOnError sorts PlayFab
 * errors into three groups: ones to drop, ones that need a fresh login through ReAuthenticate, and
 * rate or availability errors handed to PlayfabRetryer for a delayed retry.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using RSG;
using Steamworks;
using System;

public class PlayfabAuthenticator
{
    public const string DEVBACKEND = "DEV_TITLE_ID";
    public const string BETABACKEND = "BETA_TITLE_ID";
    public const string LIVEBACKEND = "LIVE_TITLE_ID";

    /// <summary>
    /// Shared by every instance. A non-empty value makes Authenticate resolve without contacting
    /// the server.
    /// </summary>
    public static string PlayFabID;
    public static string SteamID;
    /// <summary>
    /// Set only by a successful login or by the local-ID path. The cached and forced-offline paths
    /// leave it unchanged.
    /// </summary>
    public static bool IsAuthenticated = false;

    public static bool ShowOfflineMessage = false;

    /// <summary>
    /// Each Authenticate call replaces this promise, so the login callbacks settle the promise of
    /// the most recent call on this instance.
    /// </summary>
    private Promise<string> m_promise = null;
    public IPromise<string> Authenticate(bool forceOffline = false, bool setTitleID = true)
    {
        m_promise = new Promise<string>();

        // A cached ID wins over any new login. forceOffline fills in a placeholder only when no ID
        // is cached, so it never overwrites a real one.
        if (!PlayFabID.IsNullOrEmpty() || forceOffline)
        {
            if (forceOffline && PlayFabID.IsNullOrEmpty())
                PlayFabID = "_IAMDOODOOFACE_";

            m_promise.Resolve(PlayFabID);
        }
        else if (UserInfo.Current.IgnorePlayfab == false)
        {
            // The title ID is chosen in order: dev first, then live when the dev backend is not
            // wanted, then live again when forced, so either flag selects live. With setTitleID
            // false, the current title ID is kept.
            if (setTitleID)
                PlayFabSettings.TitleId = DEVBACKEND;

            if (UserInfo.Current.UseDevPlayFab == false)
            {
                Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " LIVEPLAYFAB is set Public Playfab SET.");
                if (setTitleID)
                    PlayFabSettings.TitleId = LIVEBACKEND;
            }

            if (UserInfo.Current.ForceLiveBackend)
            {
                Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " FORCING LIVE BACKEND is set Public Playfab SET.");
                if (setTitleID)
                    PlayFabSettings.TitleId = LIVEBACKEND;
            }

            if (UserInfo.Current.IgnoreSteam == false)
            {
                _loginWithSteam();
            }
            else
            {
                _loginWithCustomID();
            }
        }
        else
        {
            // No server call is made. The first 14 characters of a new GUID serve as the ID: eight
            // hex digits, a hyphen, four hex digits and a trailing hyphen.
            PlayFabID = Guid.NewGuid().ToString().Substring(0, 14);
            _onGeneralLoginSuccess();
        }
        return m_promise;
    }

    private void _onGeneralLoginSuccess()
    {
        IsAuthenticated = true;
        m_promise.Resolve(PlayFabID);
    }
    private void _onGeneralLoginFailure(PlayFabError error)
    {
        // The promise is rejected with only the error code's name as the message.
        m_promise.Reject(new System.Exception(error.Error.ToString()));
    }

    /// <summary>
    /// Returns true only when no special handling took over and the caller's own path should run;
    /// in that case callBack, if given, is also invoked here. One error can hit several branches.
    /// NotAuthenticated is in the drop list and also starts ReAuthenticate, and the result is false
    /// either way.
    /// </summary>
    public static bool CanRetryOnError(PlayFabError error, System.Action callBack = null)
    {
        bool doNormalCallback = true;
        switch (error.Error)
        {
            case PlayFabErrorCode.AccountBanned:
            case PlayFabErrorCode.AccountDeleted:
            case PlayFabErrorCode.AccountNotFound:
            case PlayFabErrorCode.APIRequestsDisabledForTitle:
            case PlayFabErrorCode.InvalidContentType:
            case PlayFabErrorCode.InvalidParams:
            case PlayFabErrorCode.InvalidRequest:
            case PlayFabErrorCode.InvalidTitleId:
            case PlayFabErrorCode.NotAuthenticated:
            case PlayFabErrorCode.NotAuthorized:
            case PlayFabErrorCode.NotAuthorizedByTitle:
            case PlayFabErrorCode.ProfileDoesNotExist:
            case PlayFabErrorCode.TitleDeleted:
            case PlayFabErrorCode.UnknownError:
                Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " NEVER RETRY ERROR occurred: " + error.Error + ", " + error.ErrorDetails);
                doNormalCallback = false;
                break;
            default:
                break;
        }

        // An expired or missing session starts a new login, and callBack runs only if that login
        // succeeds.
        if (error.Error == PlayFabErrorCode.InvalidSessionTicket || error.Error == PlayFabErrorCode.NotAuthenticated)
        {
            Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " NOT AUTHENTICATED SESSION EXPIRED: " + error.Error + ", " + error.ErrorDetails);
            doNormalCallback = false;
            ReAuthenticate(callBack);
        }

        // Throttling and availability errors are queued on PlayfabRetryer, whose delay grows with
        // the queue length.
        switch (error.Error)
        {
            case PlayFabErrorCode.APIClientRequestRateLimitExceeded:
            case PlayFabErrorCode.APIConcurrentRequestLimitExceeded:
            case PlayFabErrorCode.ConcurrentEditError:
            case PlayFabErrorCode.DataUpdateRateExceeded:
            case PlayFabErrorCode.DownstreamServiceUnavailable:
            case PlayFabErrorCode.InvalidAPIEndpoint:
            case PlayFabErrorCode.OverLimit:
                Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " Spamming Service Retry with Backoff: " + error.Error + ", " + error.ErrorDetails);
                doNormalCallback = false;
                PlayfabRetryer.Instance.Retry(callBack);
                break;
        }

        if (doNormalCallback && callBack != null)
        {
            Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " NOT AUTHENTICATED/SESSIOn EXPIRED: " + error.Error + ", " + error.ErrorDetails);
            callBack();
        }

        return doNormalCallback;
    }

    public static void ReAuthenticate(System.Action callBack)
    {
        
        // Clearing the cached ID is what stops Authenticate from resolving at once with the old
        // one.
        PlayFabID = null;
        IsAuthenticated = false;

        new PlayfabAuthenticator().Authenticate().Then(r =>
        {
            Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " REAUTHENTICATED SUCCESS, running callback" + callBack);
            if (callBack != null)
            {
                callBack();
            }
        }).Catch(r => 
        {
            // A failed re-login is only logged, and callBack is never run.
            Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " REAUTHENTICATED Caught Exception - Doing Nothing");
        });
    }

    private void _loginWithCustomID()
    {
        // The machine name is the fallback when no custom ID is configured, so every login from
        // one machine uses the same custom ID unless PlayFabCustomID is set.
        string id = Environment.MachineName;
        bool shouldCreateAccount = UserInfo.Current.CreateAccount;
        if (UserInfo.Current.PlayFabCustomID.IsNullOrEmpty() == false)
        {
            id = UserInfo.Current.PlayFabCustomID;
        }

        // Whether a missing account is created comes from user settings, unlike the Steam path,
        // which always creates one.
        var request = new LoginWithCustomIDRequest { CustomId = id, CreateAccount = shouldCreateAccount };
        PlayFabClientAPI.LoginWithCustomID(request, _onCustomIDLoginSuccess, _onCustomIDLoginFailure);
    }

    private void _onCustomIDLoginSuccess(LoginResult result)
    {

        PlayFabID = result.PlayFabId;
        _onGeneralLoginSuccess();
    }

    private void _onCustomIDLoginFailure(PlayFabError error)
    {
        Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + error.GenerateErrorReport());
        _onGeneralLoginFailure(error);
    }


    private void _loginWithSteam()
    {
        // The ticket goes into a 1024-byte buffer. GetAuthSessionTicket reports how many bytes it
        // wrote, and the array is trimmed to that length.
        byte[] ticket = new byte[1024];
        uint ticketSize;
        SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out ticketSize);
        Array.Resize(ref ticket, (int)ticketSize);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Each byte becomes two lowercase hex digits; for example, 0x0A becomes "0a". An N-byte
        // ticket therefore gives a 2N-character string for the request.
        foreach (byte b in ticket)
        {
            sb.AppendFormat("{0:x2}", b);
        }

        string ticketString = sb.ToString();

        var request = new LoginWithSteamRequest { CreateAccount = true, SteamTicket = ticketString };
        PlayFabClientAPI.LoginWithSteam(request, _onSteamLoginSuccess, _onSteamLoginFailure);
    }

    private void _onSteamLoginSuccess(LoginResult result)
    {
        PlayFabID = result.PlayFabId;
        // SteamID is only ever filled on the Steam path.
        SteamID = SteamUser.GetSteamID().ToString();

        _onGeneralLoginSuccess();
    }

    private void _onSteamLoginFailure(PlayFabError error)
    {
        Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + error.GenerateErrorReport());
        _onGeneralLoginFailure(error);
    }

    //not used anymore
    private void _loginWithEmail()
    {
        //this is the info requested when the player is authenticated. This will be needed to create their profile.
        var getPlayerCombinedInfoRequestParams = new GetPlayerCombinedInfoRequestParams();
        getPlayerCombinedInfoRequestParams.GetPlayerStatistics = true;

        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest()
        {
            Email = "test.player@mail.example",
            Password = "<PASSWORD>",
            InfoRequestParameters = getPlayerCombinedInfoRequestParams
        }, _onEmailLoginSuccess, _onEmailFailure);
    }

    private void _onEmailFailure(PlayFabError error)
    {
        Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + "Here's some debug information:");
        Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + error.GenerateErrorReport());


        //if no playfab account found - try register
        if (error.Error == PlayFabErrorCode.AccountNotFound)
        {

            PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest()
            {
                Username = "TestPlayer",
                Email = "test.player@mail.example",
                Password = "<PASSWORD>"
            }, _onRegisterSuccess, _onEmailLoginFailure);
        }

    }

    private void _onRegisterSuccess(RegisterPlayFabUserResult result)
    {
        PlayFabID = result.PlayFabId;
        _onGeneralLoginSuccess();
    }

    private void _onEmailLoginSuccess(LoginResult result)
    {
        PlayFabID = result.PlayFabId;
        _onGeneralLoginSuccess();
    }
    private void _onEmailLoginFailure(PlayFabError error)
    {
        Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + error.GenerateErrorReport());
        _onGeneralLoginFailure(error);
    }
}
