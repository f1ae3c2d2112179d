// Stand-in for CurvedUI (namespace CurvedUI): CurvedUISettings (the curved canvas; nothing is bent here) and
// CurvedUIInputModule (global namespace), an input module on the EventSystem with the desktop pointer of StandaloneInputModule.
// Instance finds the module, or adds it to the current EventSystem (creating one if there is none).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CurvedUI
{
    public class CurvedUIVertexEffect : BaseMeshEffect
    {
    }

    public class CurvedUISettings : MonoBehaviour
    {
        // Each graphic below the canvas gets the (inert) curving effect once.
        public void AddEffectToChildren()
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; ++i)
            {
                if (graphics[i].GetComponent<CurvedUIVertexEffect>() == null)
                {
                    graphics[i].gameObject.AddComponent<CurvedUIVertexEffect>();
                }
            }
        }
    }
}

// CurvedUIInputModule is used without an import of CurvedUI (ControllerSetup): it is in the global namespace.
public class CurvedUIInputModule : StandaloneInputModule
{
    private static CurvedUIInputModule s_Instance;

    public static CurvedUIInputModule Instance
    {
        get
        {
            if (s_Instance == null)
            {
                EventSystem system = EventSystem.current;
                if (system == null)
                {
                    system = UnityEngine.Object.FindObjectOfType<EventSystem>();
                }
                if (system == null)
                {
                    system = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                s_Instance = system.GetComponent<CurvedUIInputModule>();
                if (s_Instance == null)
                {
                    s_Instance = system.gameObject.AddComponent<CurvedUIInputModule>();
                }
            }
            return s_Instance;
        }
        set { s_Instance = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        if (s_Instance == null)
        {
            s_Instance = this;
        }
    }

    protected override void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
        base.OnDestroy();
    }
}
