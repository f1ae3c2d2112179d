// PlayFab sign-in — custom ID, Steam and offline logins, retryable errors and re-authentication.
using System;
using PlayFab;
using UnityEngine;
using Xunit;

public class PlayfabSignInTests
{
    /// <summary>
    /// There is no Dispose here; instead, because xUnit builds a new instance per test, the
    /// constructor resets the engine, the local PlayFab service, the authenticator's static ID and
    /// flag, and UserInfo so that no test inherits another test's sign-in.
    /// </summary>
    public PlayfabSignInTests()
    {
        Engine.Reset();
        PlayFabLocalService.Reset();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
    }

    [Fact]
    public void CustomIdSignInResolvesWithThePlayersId()
    {
        // Ignoring Steam and setting a custom ID with CreateAccount picks the custom-ID login,
        // which is expected to resolve within three frames and to set the title ID to the live
        // backend.
        UserInfo.Current.IgnoreSteam = true;
        UserInfo.Current.CreateAccount = true;
        UserInfo.Current.PlayFabCustomID = "tester";
        string id = null;

        new PlayfabAuthenticator().Authenticate().Then(result => { id = result; });
        Engine.RunFrames(3);

        Assert.False(string.IsNullOrEmpty(id));
        Assert.Equal(id, PlayfabAuthenticator.PlayFabID);
        Assert.True(PlayfabAuthenticator.IsAuthenticated);
        Assert.Equal(PlayfabAuthenticator.LIVEBACKEND, PlayFabSettings.TitleId);
    }

    [Fact]
    public void SteamSignInWithoutSteamIsRejected()
    {
        // A fresh UserInfo does not ignore Steam, so Authenticate is expected to try the Steam
        // login, which is rejected because Steam is absent, and to leave the authenticator signed
        // out.
        Exception failure = null;

        new PlayfabAuthenticator().Authenticate().Catch(e => { failure = e; });
        Engine.RunFrames(3);

        Assert.NotNull(failure);
        Assert.False(PlayfabAuthenticator.IsAuthenticated);
    }

    [Fact]
    public void IgnoringPlayfabSignsInOfflineWithAGeneratedId()
    {
        UserInfo.Current.IgnorePlayfab = true;
        string id = null;

        // No frames are run, so the offline sign-in is expected to resolve at once with a
        // 14-character ID.
        new PlayfabAuthenticator().Authenticate().Then(result => { id = result; });

        Assert.Equal(14, id.Length);
        Assert.True(PlayfabAuthenticator.IsAuthenticated);
    }

    [Fact]
    public void RateLimitedCallIsRetriedAfterTheBackOff()
    {
        int calls = 0;

        // A rate-limit error is expected to return false and to call back once after a back-off:
        // no call after 19 s, one call by 21 s. The casts to int truncate the frame counts.
        bool normal = PlayfabAuthenticator.CanRetryOnError(new PlayFabError { Error = PlayFabErrorCode.APIClientRequestRateLimitExceeded }, () => calls++);
        Engine.RunFrames((int)(19f / Engine.FrameTime));
        int callsBeforeBackOff = calls;
        Engine.RunFrames((int)(2f / Engine.FrameTime));

        Assert.False(normal);
        Assert.Equal(0, callsBeforeBackOff);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void ErrorThatNeverRetriesDoesNotCallBack()
    {
        int calls = 0;

        // InvalidParams is expected to return false and never call back, even after ten frames.
        bool normal = PlayfabAuthenticator.CanRetryOnError(new PlayFabError { Error = PlayFabErrorCode.InvalidParams }, () => calls++);
        Engine.RunFrames(10);

        Assert.False(normal);
        Assert.Equal(0, calls);
    }

    [Fact]
    public void ExpiredSessionSignsInAgainThenCallsBack()
    {
        UserInfo.Current.IgnoreSteam = true;
        UserInfo.Current.CreateAccount = true;
        PlayfabAuthenticator.PlayFabID = "expired";
        int calls = 0;

        // An expired session ticket is expected to trigger a fresh custom-ID sign-in that replaces
        // the stale ID, after which the callback runs exactly once.
        PlayfabAuthenticator.CanRetryOnError(new PlayFabError { Error = PlayFabErrorCode.InvalidSessionTicket }, () => calls++);
        Engine.RunFrames(3);

        Assert.Equal(1, calls);
        Assert.NotEqual("expired", PlayfabAuthenticator.PlayFabID);
        Assert.True(PlayfabAuthenticator.IsAuthenticated);
    }
}
