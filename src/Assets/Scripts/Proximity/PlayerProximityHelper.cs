/*
 * Fades a set of renderers and UI images toward an alpha level chosen by the types of nearby
 * proximity objects, and fades them back when those objects leave. The ProximityObject found on
 * Awake calls OnEnterProximity and OnLeaveProximity, which compute a target alpha in m_maximumEnd
 * and arm a fade. Update then steps that fade every frame through _fade. Each ObjectsToFade entry
 * is paired by enumeration order with one MaterialSwapper, which moves the renderers onto material
 * instances while they fade and back to the shared material once alpha returns to full.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;
using SSTP;
using System.Linq;

public class PlayerProximityHelper : SerializedMonoBehaviour
{
    /// <summary>
    /// Looked up by _getFadeByType; when several entries share a Type, the first one wins.
    /// </summary>
    [ListDrawerSettings(ShowIndexLabels = true)]
    public List<ProximityFadeType> FadeTypeList;

    [DictionaryDrawerSettings(DisplayMode = DictionaryDisplayOptions.ExpandedFoldout)]
    public Dictionary<GameObject, List<Renderer>> ObjectsToFade;
    [DictionaryDrawerSettings(DisplayMode = DictionaryDisplayOptions.ExpandedFoldout)]
    public Dictionary<GameObject, List<Image>> ImagesToFade;
    public bool UseAlt;
    public bool DEBUG;

    //  PRIVATE   --------------------------------
    private ProximityObject m_proxObj;
    private bool m_lerpToOne;
    private bool m_lerpToZero;
    private float m_endVal;
    private System.Action<ProximityObject> m_lastEvent;
    private ProximityObject m_lastObject;
    /// <summary>
    /// Index k here matches the k-th entry in ObjectsToFade's enumeration order, so the two must be
    /// rebuilt together.
    /// </summary>
    private List<MaterialSwapper> m_swapper = new List<MaterialSwapper>(); //  Handles swapping the shared material with a material instance
    /// <summary>
    /// Fade parameter: fade-ins drive it from 0 up to 1, fade-outs from 1 down to 0, and it is
    /// clamped when a fade ends.
    /// </summary>
    private float m_lerpT = 1;
    /// <summary>
    /// Alpha level reached by the previous fade, used as the starting point of the next one.
    /// </summary>
    private float m_minimumStart = 1;
    /// <summary>
    /// Target alpha for the current fade, the smallest fade value among the relevant nearby
    /// objects; 1 means fully visible.
    /// </summary>
    private float m_maximumEnd = 1;
    private float m_startVal = 1;



    #region Public Functions

    public GameObject Owner { get; set; }

    #endregion



    #region LifeCycle OVerrides

    void Awake()
    {
        // Requires a ProximityObject on the same GameObject; without one the listener setup fails.
        m_proxObj = GetComponent<ProximityObject>();
        m_proxObj.SetProximityEnterListener(OnEnterProximity);
        m_proxObj.SetProximityLeaveListener(OnLeaveProximity);

        _initSwapper();

    }

    public void SetType(int type)
    {
        m_proxObj.Type = type;
    }

    //  If this proximity object is our local player then tag this player so that we are not materializing our own
    public void IAmLocal(bool local)
    {
        m_proxObj.IAmLocal = local;
    }

    /// <summary>
    /// Replaces both dictionaries, so earlier entries are dropped; a GameObject listed twice makes
    /// Dictionary.Add throw.
    /// </summary>
    public void SetObjectsToFade(List<GameObject> objects)
    {
        ObjectsToFade = new Dictionary<GameObject, List<Renderer>>();
        ImagesToFade = new Dictionary<GameObject, List<Image>>();

        for (int i = 0; i < objects.Count; i++)
        {
            if(DEBUG)
                Debug.Log("#PROXIMITYDEBUG# " + $"{nameof(SetObjectsToFade)}: " + objects[i].name);

            ObjectsToFade.Add(objects[i], objects[i].GetComponentsInChildren<Renderer>().ToList());
            ImagesToFade.Add(objects[i], objects[i].GetComponentsInChildren<Image>().ToList());
        }

        // Swappers must be recreated so there is again one per ObjectsToFade entry.
        _initSwapper();
    }

    private void _initSwapper()
    {
        m_swapper.Clear();

        //  If the number of objects has been set then create a swapper for each
        if (ObjectsToFade != null && ObjectsToFade.Count > 0)
        {
            for(int i = 0; i < ObjectsToFade.Count; i++)
            {
                m_swapper.Add(new MaterialSwapper());
            }
        }
    }

    void Update()
    {
        _fade();
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Relies on m_swapper having at least as many entries as ObjectsToFade, which _initSwapper
    /// keeps true.
    /// </summary>
    public void RestoreMaterial()
    {
        if (ObjectsToFade != null)
        {
            for (int k = 0; k < ObjectsToFade.Count; k++)
            {
                m_swapper[k].RestoreSharedMatMaterial();
            }
        }
    }
    #endregion



    #region Private Functions

    public void OnEnterProximity(ProximityObject obj)
    {
        if (ObjectsToFade != null && ObjectsToFade.Count > 0)
        {
            int k = 0;

            // Must run before _fadeOut, which reads the lowered m_maximumEnd as its new target.
            _calculateFadeOut(obj);

            foreach (KeyValuePair<GameObject, List<Renderer>> d in ObjectsToFade)
            {
                if (!m_swapper[k].IsInstanced)
                {
                    m_swapper[k].SetMaterialInstance(d.Value);  //  Set the material instance so we can alpha fade in & out
                }
                k++;
            }
            _fadeOut();
        }
    }


    public void OnLeaveProximity(ProximityObject obj)
    {
        if (ObjectsToFade != null && ObjectsToFade.Count > 0)
        {
            _calculateFadeIn(obj);
            _fadeIn();
        }
    }

    //  Calcualcate the Max alpha value of items in the collider list
    private void _calculateFadeOut(ProximityObject obj)
    {
        if (obj != null)
        {
            float type = _getFadeByType(obj.Type);

            //  If I am local to that object then king me
            if (obj.IAmLocal)
            {
                // An object marked as local forces full fade-out to alpha 0.
                type = 0;
            }
            
            if (type < m_maximumEnd)
            {
                m_maximumEnd = type;
            }
        }
    }

    /// <summary>
    /// Returns 0, full fade-out, for a type with no entry in FadeTypeList.
    /// </summary>
    private float _getFadeByType(int type)
    {
        for (int i = 0; i < FadeTypeList.Count; i++)
        {
            if (FadeTypeList[i].Type == type)
            {
                if (UseAlt)
                {
                    return FadeTypeList[i].AltFade;
                }
                else //  Default
                {
                    
                    return FadeTypeList[i].Fade;
                }
            }
        }

        return 0;
    }


    //  Calcualcate the Max alpha value of items in the collider list
    private void _calculateFadeIn(ProximityObject obj)
    {
        if (obj != null)
        {
            float type = m_maximumEnd = 1;

            for(int k = 0; k < m_proxObj.ProximityDataList.Count; k++)
            {                
                type = _getFadeByType(m_proxObj.ProximityDataList[k].obj.Type);

                if (m_maximumEnd >= type)
                {
                    m_maximumEnd = type;
                }
            }
        }
    }


    //  Fade the Material instance up or down
    private void _fade()
    {
        if (ObjectsToFade != null && ObjectsToFade.Count > 0)
        {
            if (m_lerpToOne)
            {
                // GlobalFadeTime is a rate: at 2 the parameter moves from 0 to 1 in half a second.
                m_lerpT += Time.deltaTime * SingletonBehaviour<ProximityManager>.Instance.GlobalFadeTime;
                // Mathf.Lerp clamps its parameter, so overshooting past 1 in the last frame still
                // yields m_endVal.
                float val = Mathf.Lerp(m_startVal, m_endVal, m_lerpT);

                _fadeObjects(val);
                _fadeImages(val);

                if (m_lerpT >= 1)
                {
                    // Only a fade that ends at full alpha returns renderers to the shared
                    // material; partial fades keep their instances.
                    if (m_maximumEnd >= 1)
                    {
                        for (int i = 0; i < ObjectsToFade.Count; i++)
                        {
                            m_swapper[i].RestoreSharedMatMaterial();  //  Set the material to the shared instance
                            _enableRenderers(true);
                        }
                    }

                    m_lerpT = 1;
                    m_lerpToOne = false;
                }
            }
            else if (m_lerpToZero)
            {
                m_lerpT -= Time.deltaTime * SingletonBehaviour<ProximityManager>.Instance.GlobalFadeTime;
                // The parameter runs downward here, so val starts at m_endVal and ends at
                // m_startVal.
                float val = Mathf.Lerp(m_startVal, m_endVal, m_lerpT);

                _fadeObjects(val);
                _fadeImages(val);

                if (m_lerpT <= 0)
                {
                    m_lerpT = 0;
                    m_lerpToZero = false;

                    // Renderers and images are hidden only when the fade actually reached 0, not
                    // when it stopped at a partial alpha.
                    if (val <= 0)
                    {
                        _enableRenderers(false);
                    }
                }
            }
        }
    }

    private void _fadeObjects(float amt)
    {
        foreach (KeyValuePair<GameObject, List<Renderer>> d in ObjectsToFade)
        {
            List<Renderer> rends = d.Value;

            for (int i = 0; i < rends.Count; i++)
            {
                //  Fade out Text
                if (rends[i].gameObject.GetComponent<TextMeshPro>())
                {
                    Color outline = ShaderHelper.GetColor(rends[i], "_OutlineColor");
                    Color text = ShaderHelper.GetColor(rends[i], "_FaceColor");

                    text.a = amt;
                    outline.a = amt;
                    
                    ShaderHelper.SetColor(rends[i], "_FaceColor", text);
                    ShaderHelper.SetColor(rends[i], "_OutlineColor", outline);
                }
                else
                {
                    ShaderHelper.SetFloat(rends[i], "_Alpha", amt);
                }
            }
        }
    }

    private void _enableRenderers(bool enable)
    {
        foreach (KeyValuePair<GameObject, List<Renderer>> d in ObjectsToFade)
        {
            List<Renderer> rends = d.Value;

            for (int i = 0; i < rends.Count; i++)
            {
                rends[i].enabled = enable;
            }
        }

        foreach (KeyValuePair<GameObject, List<Image>> d in ImagesToFade)
        {
            List<Image> rends = d.Value;

            for (int i = 0; i < rends.Count; i++)
            {
                rends[i].enabled = enable;
            }
        }
    }

    private void _fadeImages(float amt)
    {
        foreach (KeyValuePair<GameObject, List<Image>> d in ImagesToFade)
        {
            List<Image> rends = d.Value;

            for (int i = 0; i < rends.Count; i++)
            {
                // Replaces the whole color with white at the given alpha, so any earlier image
                // tint is not preserved.
                rends[i].color = new Color(1, 1, 1, amt);
            }
        }
    }

    private void _fadeIn()
    {
        // A fade-in already underway continues from its current parameter instead of jumping back
        // to 0.
        if (!m_lerpToOne)
        {
            m_lerpT = 0;
        }

        m_lerpToOne = true;
        m_lerpToZero = false;
        // Example: after fading out to 0.3, m_minimumStart is 0.3; if no objects remain, the
        // target is 1 and val rises from 0.3 to 1.
        m_startVal = m_minimumStart;
        m_endVal = m_maximumEnd;
        m_minimumStart = m_maximumEnd;

        //  Enable the renderers if the end alpha is above zero
        if (m_endVal > 0)
        {
            // Renderers hidden by a fade-out to zero must be shown again before their alpha can
            // rise.
            _enableRenderers(true);
        }
    }

    private void _fadeOut()
    { 
        // Same as in _fadeIn: a fade-out already in progress keeps its parameter rather than
        // restarting.
        if (!m_lerpToZero)
        {
            m_lerpT = 1;
        }

        m_lerpToZero = true;
        m_lerpToOne = false;
        // Start and end are swapped because the parameter falls from 1: val moves from the old
        // level m_minimumStart, say 1, down to the new target, say 0.3.
        m_startVal = m_maximumEnd;
        m_endVal = m_minimumStart; 
        m_minimumStart = m_maximumEnd;
    }

    #endregion
}
