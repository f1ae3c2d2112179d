// Stand-in for VRTK 3.x (VR Toolkit): the pointer component, policy lists, player-object tagging and the shared
// naming helper. No controller is present, so a pointer is never activated by a button here; its settings are
// kept as set.
using System.Text;
using UnityEngine;

namespace VRTK
{
    public class VRTK_PolicyList : MonoBehaviour
    {
    }

    public class VRTK_Pointer : MonoBehaviour
    {
        public VRTK_BasePointerRenderer pointerRenderer;
        public VRTK_ControllerEvents.ButtonAlias activationButton = VRTK_ControllerEvents.ButtonAlias.TouchpadPress;
        public bool holdButtonToActivate = true;
        public VRTK_ControllerEvents.ButtonAlias selectionButton = VRTK_ControllerEvents.ButtonAlias.TouchpadPress;
        public bool enableTeleport = true;
        public VRTK_PolicyList targetListPolicy;
    }

    public class VRTK_PlayerObject : MonoBehaviour
    {
        public enum ObjectTypes
        {
            Null,
            CameraRig,
            Headset,
            Controller,
            Pointer,
            Highlighter,
            Collider
        }

        public ObjectTypes objectType;

        /// <summary>Tags the object with a VRTK_PlayerObject of the given type, adding the component if missing.</summary>
        public static void SetPlayerObject(GameObject obj, ObjectTypes objType)
        {
            if (obj == null)
            {
                return;
            }
            VRTK_PlayerObject playerObject = obj.GetComponent<VRTK_PlayerObject>();
            if (playerObject == null)
            {
                playerObject = obj.AddComponent<VRTK_PlayerObject>();
            }
            playerObject.objectType = objType;
        }
    }

    public static class VRTK_SharedMethods
    {
        /// <summary>Builds a VRTK object name: "[VRTK]", "[AUTOGEN]" when auto-generated, then each part in brackets.</summary>
        public static string GenerateVRTKObjectName(bool autoGen, params object[] replacements)
        {
            StringBuilder name = new StringBuilder("[VRTK]");
            if (autoGen)
            {
                name.Append("[AUTOGEN]");
            }
            if (replacements != null)
            {
                for (int i = 0; i < replacements.Length; i++)
                {
                    name.Append('[').Append(replacements[i]).Append(']');
                }
            }
            return name.ToString();
        }
    }
}
