/*
 * Declares an AmbientBoid subtype with no members of its own, so all of its behaviour comes from
 * AmbientBoid.
 */
using UnityEngine;
using UnityEngine.AI;

public class AmbientEel : AmbientBoid
{
}
