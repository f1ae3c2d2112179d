using UnityEngine;
using UnityEngine.AI;

public class AmbientFish : AmbientBoid
{  
}
