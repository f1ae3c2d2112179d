using RALRENOR;
using UnityEngine;
using UnityUtilities;

public class UITestSetup : MonoBehaviour
{
    public void Awake()
    {
        PlayerProfile profile = PlayerProfile.LoadFromFile(PlayerProfile.ProfileFileName);
        profile.save();

        PlayerProfile.SetCurrentPlayer(profile);
    }
}
