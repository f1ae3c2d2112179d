/*
 * Base component for a player's visuals: it creates and tears down a speaker highlighter, a name
 * display and a proximity helper around the lifecycle of a God object. RegisterCallbacks hooks
 * _onGodInit and _onGodDestroyed to m_god's events, so m_god must be set before it is called. Init
 * must also run first, because those handlers go through m_visualGod. The avatar mask lives in
 * VisualGod and is reached through the m_avatarMask property. _getChampionMedalLocator
 * dereferences it, so _loadMask must have run before that is called. Subclasses change behaviour
 * by overriding the protected virtual hooks.
 */
using UnityEngine;
using RALRENOR;
using RALRENOR.GameStates;
using System.Collections.Generic;

public class BasePlayer : MonoBehaviour
{
    // Prefabs
    [Header("Prefabs")]
    public GameObject GodPrefab;    
    public PlayerSpeakerHighlighter SpeakerHighlighterPrefab = null;
    public PlayerName PlayerNameSlot = null;
    public PlayerProximityHelper ProximityHelperPrefab = null;
    public PlayerProximityHelper SpectatorProximityHelperPrefab = null;
    public PlayerProximityHelper HandsProximityHelperPrefab = null;

    // Mask
    [Header("Mask")]
    public MaskData MaskList = null;

    // Debug
    public bool DEBUG = false;

    protected RALRENOR.God m_god = null;
    protected PlayerProximityHelper m_proxObject = null;

    protected PlayerSpeakerHighlighter m_spk = null;
    /// <summary>
    /// Holds the name display and the avatar mask; it stays null until Init creates it.
    /// </summary>
    VisualGod m_visualGod;

    protected void Init()
    {
        // Must run before any handler or the m_avatarMask property is used, since all of them
        // reach m_visualGod.
        m_visualGod = new VisualGod(PlayerNameSlot);
    }

    public PlayerSpeakerHighlighter GetSpeakerHighlighter()
    {
        return m_spk;
    }


    public virtual void RegisterCallbacks()
    {
        m_god.OnInit += _onGodInit;
        m_god.OnDestroyed += _onGodDestroyed;
    }

    protected virtual void _onGodInit()
    {
        // Each setter below first tears down its own previous object, so a repeated init does not
        // leave duplicates.
        _setSpeakerHighlight();
        _setPlayerName();
        // Spectators get the spectator helper prefab instead of the regular one.
        _setProximityObject(m_god.IsSpectator());
    }

    protected virtual void _onGodDestroyed()
    {
        _destroyProximityObject();
        _destroySpeakerHighlight();
        _destroyPlayerName();
    }

    void _destroyProximityObject()
    {
        // Unity's overloaded bool test also treats an already destroyed helper as absent.
        if (m_proxObject)
        {
            // RestoreMaterial is called before Destroy, while the helper is still a live object.
            m_proxObject.RestoreMaterial();
            Destroy(m_proxObject.gameObject);
            m_proxObject = null;
        }
    }

    void _destroySpeakerHighlight()
    {
        if (m_spk != null)
        {          
            Destroy(m_spk.gameObject);
            m_spk = null;
        }
    }

    protected virtual void _setSpeakerHighlight()
    {
        _destroySpeakerHighlight();

        if (SpeakerHighlighterPrefab != null)
        {
            Transform locator = _getLocator();
            // The highlighter is parented under the locator, so it follows that point on the
            // player.
            m_spk = Instantiate(SpeakerHighlighterPrefab, locator);
            m_spk.Init(m_god.VoiceSpeaker);
        }
    }

    protected virtual Transform _getLocator()
    {
        return m_visualGod.GetLocator();
    }

    protected virtual Transform _getChampionMedalLocator()
    {
        // Transform.Find with a plain name searches only direct children of the mask; if no such
        // child exists, the mask root is used.
        var locator = m_avatarMask.transform.Find("ChampionMedalLocator");
        if (locator == null)
        {
            locator = m_avatarMask.transform;
        }

        return locator;
    }

    protected virtual void _destroyPlayerName()
    {
        m_visualGod.DestroyPlayerName();
    }

    protected virtual void _setPlayerName()
    {
        m_visualGod.SetPlayerName(m_god);
    }   

    protected virtual void _setProximityObject(bool forceSpectator = false)
    {
        _destroyProximityObject();

        // Non-spectators get the regular prefab and spectators get the spectator prefab; if the
        // matching prefab is unset, no helper is created.
        if (forceSpectator == false && ProximityHelperPrefab != null)
        {
            m_proxObject = Instantiate(ProximityHelperPrefab, transform);
            m_proxObject.DEBUG = DEBUG;
        }
        else if (forceSpectator == true && SpectatorProximityHelperPrefab != null)
        {
            m_proxObject = Instantiate(SpectatorProximityHelperPrefab, transform);
            m_proxObject.DEBUG = DEBUG;
            // UseAlt is set only when the game is outside all six listed states; for example,
            // during State.War it is false.
            if (RALRENOR.Net.GameManager.Instance.GameState != RALRENOR.Net.GameManager.State.PrepareForWar &&
                RALRENOR.Net.GameManager.Instance.GameState != RALRENOR.Net.GameManager.State.War &&
                RALRENOR.Net.GameManager.Instance.GameState != RALRENOR.Net.GameManager.State.SuddenDeath &&
                RALRENOR.Net.GameManager.Instance.GameState != RALRENOR.Net.GameManager.State.RoundBegin &&
                RALRENOR.Net.GameManager.Instance.GameState != RALRENOR.Net.GameManager.State.RoundOver &&
                RALRENOR.Net.GameManager.Instance.GameState != RALRENOR.Net.GameManager.State.DisplayingFactionChoices)
            {
                m_proxObject.UseAlt = true;
            }
            else
            {
                m_proxObject.UseAlt = false;
            }
        }

        // Shared setup for whichever helper was made: it fades whatever m_avatarMask holds at this
        // moment and is told whether the God is local.
        if (m_proxObject != null)
        {
            List<GameObject> avatarSurfaceList = new List<GameObject>();
            avatarSurfaceList.Add(m_avatarMask);
            m_proxObject.Owner = m_god.gameObject;
            m_proxObject.SetObjectsToFade(avatarSurfaceList);
            m_proxObject.IAmLocal(m_god.IsLocalPlayer());
        }
    }

    /// <summary>
    /// Empty hook for subclasses to override.
    /// </summary>
    protected virtual void _setupHands()
    {
    }

    protected virtual void _loadMask()
    {
        // MaskIndex indexes the asset's list directly, so an out-of-range index throws.
        GameObject mask = MaskList.MaskList[m_god.MaskIndex].MaskPrefab; 
        m_avatarMask = Instantiate(mask);
        // Assigning transform.parent keeps the world position, so the local position is reset
        // afterwards to place the mask on the player's origin.
        m_avatarMask.transform.parent = transform;
        m_avatarMask.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Redirects to VisualGod so the mask reference is stored in one place.
    /// </summary>
    protected GameObject m_avatarMask
    {
        get => m_visualGod.AvatarMask;
        set => m_visualGod.AvatarMask = value;
    }
}
