/*
 * Spawns scene-surviving copies of the witch's body and broom at this position when it starts.
 */
using UnityEngine;

public class WitchSFXDeath : MonoBehaviour
{
    public WitchBroom BroomObject;
    public WitchBody WitchBodyObject;

    void Start()
    {
        var bodyClone = Instantiate(WitchBodyObject, transform.position, Quaternion.identity);
        DontDestroyOnLoad(bodyClone);

        var broomClone = Instantiate(BroomObject, transform.position, Quaternion.identity);
        DontDestroyOnLoad(broomClone);
    }
}
