/*
 * Holds a string-to-GameObject lookup that Odin serializes, since Unity cannot serialize
 * dictionaries itself.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;


public class GameObjectMap : SerializedMonoBehaviour
{
    public Dictionary<string, GameObject> Map;
}
