// Shared by the progress tests: the repository's root (for the shipped data files) and a scratch working
// folder, since the game writes player.json, Stats.json and LocalSettings.json to the current directory.
using System;
using System.IO;

/// <summary>
/// Changes the process-wide current directory, so tests that use it must not run alongside others
/// that rely on that directory.
/// </summary>
public sealed class ScratchDirectory : IDisposable
{
    private readonly string m_previous;
    public readonly string Path;

    public ScratchDirectory()
    {
        m_previous = Directory.GetCurrentDirectory();
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "progress-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path);
        Directory.SetCurrentDirectory(Path);
    }

    /// <summary>
    /// Walks up from the test binary's folder to the first folder that holds Program.slnx. If no
    /// folder does, dir ends as null and the Combine line throws.
    /// </summary>
    public static string RepoFile(string relative)
    {
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(System.IO.Path.Combine(dir.FullName, "Program.slnx")))
        {
            dir = dir.Parent;
        }
        return System.IO.Path.Combine(dir.FullName, relative);
    }

    public void Dispose()
    {
        // The old directory is restored before the delete, because on Windows the current
        // directory can't be removed.
        Directory.SetCurrentDirectory(m_previous);
        // A folder that can't be deleted is left behind, and the test does not fail.
        try { Directory.Delete(Path, true); } catch (IOException) { }
    }
}

public static class ProgressSignIn
{
    // Signs a fresh PlayFab account in with a custom id, as the splash screen does without Steam.
    public static void SignIn(string customId)
    {
        // The static sign-in state is cleared first, so a sign-in from an earlier test doesn't
        // carry into this one.
        PlayFab.PlayFabLocalService.Reset();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        UserInfo.Current = UnityEngine.ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnoreSteam = true;
        UserInfo.Current.CreateAccount = true;
        UserInfo.Current.PlayFabCustomID = customId;
        new PlayfabAuthenticator().Authenticate();
        UnityEngine.Engine.RunFrames(3);
    }
}
