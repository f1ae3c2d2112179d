/*
 * Single scene instance that instantiates a list of prefabs once into a throwaway parent, which is
 * destroyed right after. The static IsPreInstantiating flag is raised for the run. Update stays
 * disabled until a run, then counts down frames before clearing the flag, so the flag stays true
 * for a set number of frames afterwards.
 */
using UnityEngine;

public class PreInstantiate : MonoBehaviour {
    
    private static PreInstantiate m_instance;
    // I know this is an awful way to hack this book-keeping into the PreInstantiate object but it'll have to do for now
    public static bool IsPreInstantiating;

    public GameObject[] ToInstantiate;

    private int m_framesBeforeNotPreInstantiating = 0;
    public int FramesToDelayResettingBool = 2;
    
    private void Awake() {
        // Update runs only after a pre-instantiation enables it.
        enabled = false;
        // The first instance becomes the singleton; later ones destroy their own GameObject.
        if (!m_instance) {
            m_instance = this;
            return;
        }
        RALRENORLog.Error("More than one PreInstantiate object tried to exist! Destroying newest (this) one ...");
        Destroy(gameObject);
	}

    private void Update() {
        if (m_framesBeforeNotPreInstantiating <= 0) {
            enabled = false;
            return;
        }
        // With the default of 2, the second Update after a run clears the flag and disables the
        // component.
        if (--m_framesBeforeNotPreInstantiating == 0) {
            IsPreInstantiating = false;
            enabled = false;
        }
    }

    private void OnDestroy() {
        if (m_instance == this) {
            m_instance = null;
            return;
        }
        RALRENORLog.Error("A PreInstantiate object existed that wasn't the only instance!");
    }

    public static bool PreInstantiateGameplayObjects() {
        // False when no instance exists or the list is empty.
        return m_instance && m_instance._preInstantiateGameplayObjects();
    }

    private bool _preInstantiateGameplayObjects() {
        if (ToInstantiate.Length == 0) {
            return false;
        }
        IsPreInstantiating = true;

        GameObject destroyParent = new GameObject("ToBeDestroyed");
        destroyParent.transform.parent = transform;
        foreach (var p in ToInstantiate) {
            Instantiate(p, destroyParent.transform);
        }
        // Destroy takes effect after the current update, so the copies exist until then.
        Destroy(destroyParent);
        m_framesBeforeNotPreInstantiating = FramesToDelayResettingBool;
        enabled = true;
        return true;
    }
}
