/*
 * Drives the in-world placement cursor. It keeps a ground marker, a billboarded magic-point
 * counter, a no-vision marker, a radius ring, a targeting arc, a sight-blocking capsule and an
 * instance of the selected card's model under this object. Callers push state in through the
 * public methods: selection, validity, widget highlight, magic value and colour. Update then reads
 * that state each frame to place and scale the counter and to animate the ground marker. Validity,
 * level-up, selection and highlight changes all go through _setRadiusIndicator, which decides
 * whether the ring is drawn.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RALRENOR.Entities;
using RALRENOR.Maps;
using RALRENOR.Net;
using RALRENOR.Projectiles;
using RALRENOR.Units;
using Util = RALRENOR.Util;
using TMPro;

namespace RALRENOR
{
  public partial class GameCursor : MonoBehaviour
  {
    public PlatformSettings PlatformSettings => BootstrapMainUI.Instance.PlatformSettings;

    /// <summary>
    /// Extra height of the no-vision marker on top of the counter's own MPCursorOffset height.
    /// </summary>
    public float NoVisionIndicatorFromMpOffset = 0.5f;

    public float MinRadiusVisualPercentIncrease = 0.3f;

    /// <summary>
    /// Rate per second at which the ground marker's validity fade moves between 0 and 1; at 1 a
    /// full fade takes one second, at 2 half a second.
    /// </summary>
    public float CursorValidityTransitionSpeed = 1f;

    public GameObject GroundCursor;
    public GameObject MPCursor;
    public GameObject RefundCursor;
    public GameObject NoVisionIndicator;
    public float MPCursorOffset;
    public float CardOffset;
    public float ScaleFactor;
    public float CardVisibleDuration;
    public float CardHideDuration;
    public Transform UnitPosition;

    public UI.DistanceScaler MPDistanceScaler;
    public Util.TargettingIndicator TowerTargettingIndicator;

    private RALRENOR.Entities.Entity m_highlightedEntity;
    private GameObject m_selectedCardObject; //We should only render graphics, all card logic should be in the ChooserModel
    private Util.TargettingIndicator m_targettingIndicator;
    private ChooserWidgetElement m_currentSelection;
    private TMP_Text m_magicText;
    private Image m_magicDial;
    /// <summary>
    /// Camera position sampled once per frame in Update and reused by the billboard helpers later
    /// in that frame.
    /// </summary>
    private Vector3 m_cachedCameraPosition;
    private Vector3 m_position;
    private int m_currentMagicPoints;
    /// <summary>
    /// Starts true, so a SetValid call does nothing until SetInvalid has run.
    /// </summary>
    private bool m_isValid = true;
    private bool m_isChooserWidgetHighlighted;
    private bool m_hidingCard;
    /// <summary>
    /// While true, SetChooserWidgetHighlighted reapplies its state even if the highlight flag has
    /// not changed; Hide sets it back to true.
    /// </summary>
    private bool m_updateMPFacingForWidget = true;
    private List<Renderer> m_groundCursorRenderers;
    private List<Renderer> m_MPCursorRenderers;
    private CapsuleCollider m_sightBlockerCollider;
    private RadiusIndicator m_radiusIndicator;
    /// <summary>
    /// Current fade position in the range 0 to 1, starting at the valid end.
    /// </summary>
    private float m_lerpT = 1f;
    /// <summary>
    /// Each of these is cleared when its fade reaches its end. The two setters never leave both
    /// set, so the fade only runs one way at a time.
    /// </summary>
    private bool m_lerpToOne;
    private bool m_lerpToZero;

    #region unity events

    /// <summary>
    /// Needs a Map in the scene, whose config supplies the ring prefab. The ring is parented
    /// without keeping its world pose, then moved to the world origin and turned 90 degrees about
    /// X. It starts hidden with zero radii.
    /// </summary>
    private void Awake()
    {
      // Takes the first text and the first image found under the counter object as the number
      // label and the fill dial.
      m_magicText = MPCursor.GetComponentInChildren<TMP_Text>();
      m_magicDial = MPCursor.GetComponentInChildren<Image>();

      var radiusIndicator = GameObject.Instantiate(Object.FindObjectOfType<Map>().Config.RadiusIndicatorPrefab);
      radiusIndicator.transform.SetParent(transform, false);
      radiusIndicator.transform.position = new Vector3(0f, 0f, 0f);
      radiusIndicator.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
      m_radiusIndicator = radiusIndicator.GetComponent<RadiusIndicator>();
      m_radiusIndicator.CacheMaterial("Cursor");
      m_radiusIndicator.SetVerticalOffset(0f);
      m_radiusIndicator.SetRadius(0f,0f, false, false, false);
      m_radiusIndicator.Hide();
    }

    /// <summary>
    /// Builds a disabled capsule child on the sight blocker layer. Its shape comes from
    /// SetSightblockColliderValues, and EnableSightblockCollider switches it on and off. Also makes
    /// a private copy of the targeting indicator prefab under the cursor.
    /// </summary>
    private void Start()
    {
      GameObject sightBlocker = new GameObject("CursorSightblocker");
      sightBlocker.transform.parent = transform;
      sightBlocker.transform.localPosition = Vector3.zero;
      m_sightBlockerCollider = sightBlocker.AddComponent<CapsuleCollider>();
      m_sightBlockerCollider.enabled = false;
      sightBlocker.layer = (int)RALRENOR.Layer.SightBlockers;

      m_targettingIndicator = Instantiate(TowerTargettingIndicator);
      m_targettingIndicator.transform.parent = transform;
    }

    /// <summary>
    /// Caches this frame's cursor and camera positions first, because _billboardObject and
    /// _getForwardDirectionFromPoint read the cached camera value later in the same frame.
    /// </summary>
    private void Update()
    {
      m_position = transform.position;
      m_cachedCameraPosition = Camera.main.transform.position;

      // While the chooser widget is highlighted, the counter is reshown and the card model is
      // hidden every frame, overriding other visibility calls.
      if (m_isChooserWidgetHighlighted)
      {
        ShowMagicText();
        SetCardVisibility(false);
      }

      if (MPCursor.GetActive())
      {
        // Over the widget, the counter sits at the cursor position at unit scale. Elsewhere it
        // floats MPCursorOffset above the cursor, faces the camera, and is scaled by
        // MPDistanceScaler from its camera distance.
        if (m_isChooserWidgetHighlighted)
        {
          MPCursor.transform.position = transform.position;
          MPCursor.transform.localScale = Vector3.one;
        }
        else
        {
          _billboardObject(MPCursor, MPCursorOffset);

          float dist = Vector3.Distance(m_cachedCameraPosition, MPCursor.transform.position);
          MPCursor.transform.localScale = Vector3.one * MPDistanceScaler.GetScale(dist);
        }
      }

      if (NoVisionIndicator.GetActive())
      {
        // Stacked above the counter, at MPCursorOffset plus NoVisionIndicatorFromMpOffset.
        _billboardObject(NoVisionIndicator, MPCursorOffset + NoVisionIndicatorFromMpOffset);
      }

      _updateGroundCursorVisuals();
    }

    #endregion

    #region accessors

    public void HideTargettingIndicator()
    {
      if (m_targettingIndicator != null && m_targettingIndicator.gameObject.activeSelf)
      {
        m_targettingIndicator.gameObject.SetActive(false);
      }
    }

    public void ShowTargettingIndicator()
    {
      if (m_targettingIndicator != null && !m_targettingIndicator.gameObject.activeSelf)
      {
        m_targettingIndicator.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Without a target, the arc height stays at 1 and projectileToUse is not read. With a target,
    /// the aim point is raised by the target's vertical offset. The straight-line distance then
    /// gives a flight time, from which the projectile computes the arc's mid height.
    /// </summary>
    public void SetTargettingIndicatorTarget(Vector3 sourcePos, Entity target, Projectile projectileToUse)
    {
      if (m_targettingIndicator != null)
      {
        float flightHeight = 1f;
        if ( target )
        {
          Vector3 targetPos = target.GetPos();
          targetPos.y += target.GetVerticalTargetOffset();
          float targetDist = (targetPos - sourcePos).magnitude;
          flightHeight = projectileToUse.CalculcateMidHeight(sourcePos, targetPos, EntityUtil.FlightTime(targetDist));
        }
        m_targettingIndicator.SetTarget(sourcePos, target, flightHeight);
      }
    }

    #endregion

    /// <summary>
    /// Returns early only when the flag is unchanged and m_updateMPFacingForWidget is false.
    /// Otherwise a highlight hides both the ring and the ground marker. Leaving the widget reshows
    /// the marker and lets _setRadiusIndicator decide about the ring.
    /// </summary>
    public void SetChooserWidgetHighlighted(bool isChooserWidgetHighlighted, Vector3 widgetForward)
    {
      if (isChooserWidgetHighlighted == m_isChooserWidgetHighlighted && !m_updateMPFacingForWidget)
      {
        return;
      }
      m_isChooserWidgetHighlighted = isChooserWidgetHighlighted;
      if (m_isChooserWidgetHighlighted)
      {
        m_radiusIndicator.Hide();
      }
      else
      {
        _setRadiusIndicator();
      }
      GroundCursor.SetActive(!m_isChooserWidgetHighlighted);
    }

    public void ShowSightblocked()
    {
      if (NoVisionIndicator.activeSelf)
      {
        return;
      }
      NoVisionIndicator.SetActive(true);
    }

    public void HideSightBlocked()
    {
      if (!NoVisionIndicator.activeSelf)
      {
        return;
      }
      NoVisionIndicator.SetActive(false);
    }

    /// <summary>
    /// Destroys the card model but keeps m_currentSelection, so a later Show can build a new model
    /// for the same selection.
    /// </summary>
    public void Hide()
    {
      if (!gameObject.activeSelf)
      {
        return;
      }
      if (m_selectedCardObject != null)
      {
        Destroy(m_selectedCardObject);
      }
      m_radiusIndicator.Hide();
      gameObject.SetActive(false);
      m_updateMPFacingForWidget = true;
    }

    public Vector3 GetPosition()
    {
      return m_position;
    }

    /// <summary>
    /// Rebuilds the ring from the current selection data, but only while the cursor is valid.
    /// </summary>
    public void SignalLevelUp()
    {
      if(m_isValid)
      {
        _setRadiusIndicator();
      }
    }

    /// <summary>
    /// Does nothing if already active. A new card model is made only when a selection exists, no
    /// model is alive, and the unit viewer is not open. In that case the ring is refreshed only
    /// while the cursor is valid.
    /// </summary>
    public void Show()
    {
      if (gameObject.activeSelf)
      {
        return;
      }
      gameObject.SetActive(true);
      if (!PlatformSettings.ManaCursor3D)
      {
        HideMagicText();
      }
      if (m_currentSelection != null && m_selectedCardObject == null)
      {
        if (!UnitViewerState.InUnitViewer)
        {
          m_selectedCardObject = Instantiate(m_currentSelection.CursorModel, UnitPosition);
          m_selectedCardObject.transform.localScale = Vector3.one;
          m_selectedCardObject.transform.localPosition = Vector3.zero;
        }
        //setting the radius indicator just in case we try to show it while the indicator is invalid
        if (m_isValid)
        {
          _setRadiusIndicator();
        }
      }
    }

    public void HideMagicText()
    {
      MPCursor.SetActive(false);
    }

    public void ShowMagicText()
    {
      MPCursor.SetActive(PlatformSettings.ManaCursor3D);
    }

    /// <summary>
    /// Clamps the value through the game manager, then truncates it. The label shows the whole part
    /// and is rewritten only when that part changes; the dial shows the fraction. For 3.4 the label
    /// reads 3 with the dial at 0.4. For exactly 3 the dial is full rather than empty, and for 0 it
    /// is empty.
    /// </summary>
    public void SetMagicText(float magicPoints)
    {
      GameManager.Instance.ClampMagic(ref magicPoints);
      int newMagic = (int)magicPoints;

      if (newMagic != m_currentMagicPoints)
      {
        m_currentMagicPoints = newMagic;
        m_magicText.text = string.Format("{0}", m_currentMagicPoints);
      }

      float remainder = magicPoints - newMagic;
      if(remainder == 0f && newMagic > 0)
      {
        m_magicDial.fillAmount = 1f;
      }
      else
      {
        m_magicDial.fillAmount = remainder;
      }
    }

    public void SetMagicValidity(bool valid)
    {
      if( valid )
      {
        m_magicText.color = Color.white;
      }
      else
      {
        m_magicText.color = Color.red;
      }
    }
	

	public void SetCardVisibility( bool visibility )
	{
		if (m_selectedCardObject != null)
		{
			m_selectedCardObject.SetActive(visibility);
		}
	}

		public void ClearCurrentSelection()
		{
			m_currentSelection = null;
		}

		/// <summary>
		/// Always destroys the old card model. A null selection stops there and leaves
		/// m_currentSelection as it was; ClearCurrentSelection is what drops it. Otherwise the new
		/// model is placed at UnitPosition with unit scale and zero offset, and the ring is
		/// refreshed; _setRadiusIndicator itself checks validity.
		/// </summary>
		public void SetActiveSelection( ChooserWidgetElement selection)
		{
			if ( m_selectedCardObject != null )
			{
				Destroy( m_selectedCardObject );
			}

			if(selection == null)
			{
				SetCardVisibility( false );
				return;
			}

			m_currentSelection = selection;
			m_selectedCardObject = Instantiate( m_currentSelection.CursorModel, UnitPosition );

			m_selectedCardObject.transform.localScale = Vector3.one;
			m_selectedCardObject.transform.localPosition = Vector3.zero;
			
            //setting the radius indicator just in case we try to show it while the indicator is invalid
            _setRadiusIndicator();
            SetCardVisibility( true );
		}

		public TMPro.TMP_Text MagicText
		{
			get { return m_magicText; }
		}

		/// <summary>
		/// Caches materials on both cursor objects, keyed by the colour's string form. It then
		/// stores the ground marker's renderers, which the validity fade writes to, and tints only
		/// the counter's renderers with the team colour. This is the only shown code that fills the
		/// ground renderer list.
		/// </summary>
		public void SetGodColor( Color godColor)
		{	
			m_godColor = godColor;
      string godColorStr = m_godColor.ToString();

      MaterialCacheManager.Instance.CacheMaterialOnObject(GroundCursor, godColorStr);
      MaterialCacheManager.Instance.CacheMaterialOnObject(MPCursor, godColorStr);

      m_groundCursorRenderers = GroundCursor.GetComponentsInChildren<Renderer>().ToList();

      m_MPCursorRenderers = MPCursor.GetComponentsInChildren<Renderer>().ToList();
      TeamColors.SetTeamColorOnRenderers(m_MPCursorRenderers, godColor);
    }

    /// <summary>
    /// Both validity setters ignore repeat calls. Each flips the flag, updates the ring, and starts
    /// the ground marker fading toward 0 for invalid or 1 for valid.
    /// </summary>
    public void SetInvalid()
    {
      if (!m_isValid)
      {
        return;
      }
      m_isValid = false;
      m_radiusIndicator.Hide();
      _setGroundCursorInValid();
    }

    public void SetValid()
    {
      if (m_isValid)
      {
        return;
      }
      m_isValid = true;
      _setRadiusIndicator();
      _setGroundCursorValid();
    }

    /// <summary>
    /// Copies only the shape fields; the capsule keeps its own transform under the cursor.
    /// </summary>
    public void SetSightblockColliderValues(CapsuleCollider collider)
    {
      m_sightBlockerCollider.center = collider.center;
      m_sightBlockerCollider.height = collider.height;
      m_sightBlockerCollider.radius = collider.radius;
      m_sightBlockerCollider.direction = collider.direction;
    }

    public void EnableSightblockCollider(bool enabled)
    {
      if (m_sightBlockerCollider != null && m_sightBlockerCollider.enabled != enabled)
      {
        m_sightBlockerCollider.enabled = enabled;
      }
    }

    /// <summary>
    /// Reads m_currentSelection without a null check, so a selection must already be set. Draws the
    /// footprint range as the inner radius, with an outer radius of 0 and the first flag set.
    /// </summary>
    public void ShowInvalidFooter()
    {
      m_radiusIndicator.SetVerticalOffset(0f);
      m_radiusIndicator.SetRadius(0f, m_currentSelection.Data.FootprintRange, true, false, false);
      m_radiusIndicator.Show();
    }

    #region private methods

    /// <summary>
    /// Starts from the selection's visualizer ranges. Channeling units draw their min range as the
    /// outer ring with no inner ring, necromancers draw no ring, and units and towers raise the
    /// ring to the prefab's firing height. The ring is shown only if the cursor is valid, not over
    /// the chooser widget, and the selection can be played; with no selection it is hidden.
    /// </summary>
    void _setRadiusIndicator()
    {
      if (m_currentSelection != null)
      {
        float farRadius = m_currentSelection.Data.VisualizerRange;
        float minRadius = m_currentSelection.Data.VisualizerMinRange;
        float verticalOffset = 0f;
        bool isTrap = m_currentSelection.IsTrap();
        if ( !isTrap)
        {
          if(m_currentSelection.IsUnit())
          {
            // Checks only the first prefab; the as cast gives null when the prefab is not of that
            // type, and Unity treats null as false.
            if (m_currentSelection.Data.EntityPrefabs[0] as ChannelingUnit)
            {
              farRadius = minRadius;
              minRadius = 0;
            }
            else if (m_currentSelection.Data.EntityPrefabs[0] as Necromancer)
            {
              farRadius = 0;
              minRadius = 0;
            }
            verticalOffset = (m_currentSelection.Data.EntityPrefabs[0] as Unit).UnitFiringOffset;
            // A firing offset of -1 is read as no offset.
            verticalOffset = (verticalOffset == -1f) ? 0 : verticalOffset;
          }
          else if(m_currentSelection.IsTower())
          {
            verticalOffset = (m_currentSelection.Data.EntityPrefabs[0] as Tower).GetVerticalFiringOffset();
          }
        }
        else
        {
          minRadius = (isTrap) ? minRadius : minRadius + (minRadius * MinRadiusVisualPercentIncrease);
        }

        if (m_isValid && !m_isChooserWidgetHighlighted && m_currentSelection.CanBePlayed())
        {
          m_radiusIndicator.SetVerticalOffset(verticalOffset);
          m_radiusIndicator.SetRadius(farRadius, minRadius, false, isTrap, false);
          m_radiusIndicator.Show();
        }
        else
        {
          m_radiusIndicator.Hide();
        }
      }
      else
      {
        m_radiusIndicator.Hide();
      }
    }

    void _setGroundCursorValid()
    {
      m_lerpToOne = true;
      m_lerpToZero = false;
    }

		void _setGroundCursorInValid()
		{
      m_lerpToOne = false;
      m_lerpToZero = true;
    }

		/// <summary>
		/// Places the object offset units above the cursor, or above overwritePosition when one is
		/// given. In VR each object points its forward away from the camera along its own line of
		/// sight. Otherwise it copies the camera's forward, so all billboards stay parallel to the
		/// screen.
		/// </summary>
		private void _billboardObject(GameObject billboard, float offset, Vector3? overwritePosition = null)
		{
			Transform billBoardCard = billboard.transform;

      Vector3 billboardOffset = Vector3.up * offset;
      billBoardCard.position = overwritePosition.HasValue
        ? overwritePosition.Value + billboardOffset
        : transform.position + billboardOffset;

      // For VR we need to create a new facing direction vector for each
      if (BootstrapMainUI.Instance.isVRMode)
			{
				billBoardCard.forward = -_getForwardDirectionFromPoint(billBoardCard.position);
			}
			// For everything else we can just copy the camera's forward directlly
			else
			{
				Transform mainCamera = Camera.main.transform;
				billBoardCard.transform.forward = mainCamera.forward;
			}
		}

    #endregion

    /// <summary>
    /// Moves m_lerpT by CursorValidityTransitionSpeed per second in the active direction and writes
    /// it to the ground renderers' _EffectValue. Lerp from 0 to 1 clamps, so the written value
    /// stays within 0 to 1 even on an overshooting frame. At speed 1 and 60 frames per second, a
    /// fade takes about 60 frames before the value is pinned and the flag cleared.
    /// </summary>
    private void _updateGroundCursorVisuals()
    {
      if (m_lerpToOne)
      {
        m_lerpT += Time.deltaTime * CursorValidityTransitionSpeed;
        float lerp = Mathf.Lerp(0f, 1f, m_lerpT);
        ShaderHelper.SetFloat(this.m_groundCursorRenderers, "_EffectValue", lerp);

        if (m_lerpT >= 1f)
        {
          m_lerpT = 1f;
          m_lerpToOne = false;
        }
      }
      else if (m_lerpToZero)
      {
        m_lerpT -= Time.deltaTime * CursorValidityTransitionSpeed;
        float lerp = Mathf.Lerp(0f, 1f, m_lerpT);
        ShaderHelper.SetFloat(this.m_groundCursorRenderers, "_EffectValue", lerp);

        if (m_lerpT <= 0f)
        {
          m_lerpT = 0f;
          m_lerpToZero = false;
        }
      }
    }

      /// <summary>
      /// Unit vector from point toward this frame's cached camera position; if the two coincide,
      /// Normalize leaves a zero vector.
      /// </summary>
      private Vector3 _getForwardDirectionFromPoint( Vector3 point)
		{
      // We want the vector that points from this point to the camera position.
      Vector3 result = m_cachedCameraPosition - point;
      result.Normalize();
      return result;
    }

		private Vector3 _calculateScale()
		{
			//Calculate our new scale based on camera position
			Vector3 ourPosition = transform.position;
			float magnitude = Vector3.Magnitude(m_cachedCameraPosition - ourPosition);
      float scale = 1f + magnitude * ScaleFactor;
			return new Vector3(scale, scale, scale);
		}
	}
}
