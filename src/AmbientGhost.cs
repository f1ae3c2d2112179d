using UnityEngine;

public class AmbientGhost : AmbientBoid
{
}
