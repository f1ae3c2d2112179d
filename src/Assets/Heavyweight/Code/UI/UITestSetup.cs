/*
 * On Awake, loads the profile from the profile file, saves it and makes it the current player.
 */
using RALRENOR;
using UnityEngine;

public class UITestSetup : MonoBehaviour
{
    public void Awake()
    {
        PlayerProfile profile = PlayerProfile.LoadFromFile(PlayerProfile.ProfileFileName);
        profile.save();

        PlayerProfile.SetCurrentPlayer(profile);
    }
}
