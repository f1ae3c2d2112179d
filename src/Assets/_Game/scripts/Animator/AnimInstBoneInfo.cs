/*
 * Exposes a string array on a Unity component so it can be filled in per object in the inspector;
 * there is no logic.
 */
using UnityEngine;

public class AnimInstBoneInfo : MonoBehaviour
{
    public string[] BonesToExtract;
}
