// The start's scenes: the Trials hub and its states, and the trials data that ships with the game, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using UnityEngine;

public static class Trials
{
    public static void Build()
    {
    }
}
