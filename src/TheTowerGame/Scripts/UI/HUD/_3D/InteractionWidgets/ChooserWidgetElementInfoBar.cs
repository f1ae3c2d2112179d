/*
 * Drives the 3D info bar on a chooser card: spawn cost and pop cap text, a pop-cap icon per card
 * category, and level stars. Awake replaces each icon and star prefab reference with a hidden
 * child instance on this object's layer and caches each star's own material, so SetType and
 * UpdateLevelStars later act on those instances. FlashSpawnCostText and FlashPopCapText start
 * timers that Update ticks each frame, toggling the text between FlashColor and its starting color
 * until the total time runs out. SetLevelData must precede UpdateLevelStars, which only reads the
 * stored values.
 */
using RALRENOR.Entities;
using TMPro;
using RALRENOR;
using UnityEngine;

namespace RALRENOR {
	// This is a better version of ChooserWidgetElementType that does everything using a single transform and can be shared between 2D and 3D widgets
	public partial class ChooserWidgetElementInfoBar : MonoBehaviour, IChooserWidgetElementInfoBar {
		public TMP_Text SpawnCostText;
		public TMP_Text PopCapText;
		
		[Header("Pop Cap Icons")]
		public GameObject UnitPopCapIcon;
		public GameObject TowerPopCapIcon;
		public GameObject TrapPopCapIcon;
		public GameObject SpellPopCapIcon;

		public GameObject[]	LevelStars;
		public float TotalFlashLength;
		public float SingleFlashLength;

		private Material[]	m_levelStarMaterials;
		private GameObject	m_activePopCapIcon;
		private MeshRenderer[] m_ignoredMeshRenderers;

		private int   m_level;
		private float m_levelProgress;

	    private float     m_totalSpawnCostFlashRemaining;
		private float     m_singleSpawnCostFlashRemaining;

	    private float     m_totalPopCapFlashRemaining;
	    private float     m_singlePopCapFlashRemaining;

	    private bool 	  m_isPopCapFlashing       = false;
		private bool 	  m_isSpawnCostFlashing    = false;

		void Awake() {
			// set the initial colors for the text
			m_spawnCostColor = SpawnCostText.color;
			m_popCapColor    = PopCapText.color;

			// From here on these public fields point at the spawned children rather than the
			// prefabs they were assigned.
			UnitPopCapIcon   = Instantiate(UnitPopCapIcon, transform);
			UnitPopCapIcon.layer = gameObject.layer;
			TowerPopCapIcon  = Instantiate(TowerPopCapIcon, transform);
			TowerPopCapIcon.layer = gameObject.layer;
			TrapPopCapIcon   = Instantiate(TrapPopCapIcon, transform);
			TrapPopCapIcon.layer = gameObject.layer;
			SpellPopCapIcon  = Instantiate(SpellPopCapIcon, transform);
			SpellPopCapIcon.layer = gameObject.layer;

			UnitPopCapIcon.SetActive(false);
			TowerPopCapIcon.SetActive(false);
			TrapPopCapIcon.SetActive(false);
			SpellPopCapIcon.SetActive(false);
			m_activePopCapIcon = null;

			// The star, material and renderer arrays share indices, so entry i of each belongs to
			// the same star.
			int numStars = LevelStars.Length;
			m_levelStarMaterials = new Material[numStars];
			m_ignoredMeshRenderers = new MeshRenderer[numStars];

			for(int i = 0; i < numStars; ++i) {
				LevelStars[i] = Instantiate(LevelStars[i], transform);
				LevelStars[i].SetActive(false);
				LevelStars[i].layer = gameObject.layer;

				MeshRenderer meshRenderer = LevelStars[i].GetComponent<MeshRenderer>();
				m_ignoredMeshRenderers[i] = meshRenderer;
				// Renderer.material returns an instance owned by this renderer, so setting
				// _UnitLevel on one star does not change stars that share the source material.
				m_levelStarMaterials[i] = meshRenderer.material;
			}
		}

		// Update is called once per frame
		void Update() {
			float deltaTime = Time.deltaTime;

			// flash timer stuff
			if (m_isSpawnCostFlashing == true) {
				m_totalSpawnCostFlashRemaining    -= deltaTime;

				// When the total expires, the base color is restored whichever phase the toggle
				// was in.
				if(m_totalSpawnCostFlashRemaining <= 0.0f) {
					m_isSpawnCostFlashing              = false;
					SpawnCostText.color                = m_spawnCostColor;

				} else {
					m_singleSpawnCostFlashRemaining   -= deltaTime;

					if (m_singleSpawnCostFlashRemaining <= 0.0f) {
						m_singleSpawnCostFlashRemaining = SingleFlashLength;
						// The toggle compares against FlashColor, so a color set through
						// SetSpawnCostTextColor mid-flash is replaced by FlashColor at the next
						// toggle. For example, TotalFlashLength 1 and SingleFlashLength 0.25 give
						// flash, base, flash, base at about 0, 0.25, 0.5 and 0.75, then base again
						// at 1.
						SpawnCostText.color = (SpawnCostText.color == FlashColor) ? m_spawnCostColor : FlashColor;
					}
				}
			}


			if (m_isPopCapFlashing == true) {
				m_totalPopCapFlashRemaining    -= deltaTime;

				if(m_totalPopCapFlashRemaining <= 0.0f) {
					m_isPopCapFlashing              = false;
					PopCapText.color                = m_popCapColor;


				} else {
					m_singlePopCapFlashRemaining   -= deltaTime;

					if (m_singlePopCapFlashRemaining <= 0.0f) {
						m_singlePopCapFlashRemaining = SingleFlashLength;
						// Same toggle as the spawn cost text, on its own independent timers.
						PopCapText.color = (PopCapText.color == FlashColor) ? m_popCapColor : FlashColor;
					}
				}
			}
		}

		public void SetType(EntityType type) {
			// Hides the previous category's icon so that only one is ever visible.
			if (m_activePopCapIcon != null) {
				m_activePopCapIcon.SetActive(false);
			}

			// Checks run in the order unit, tower, trap; any other type, spells included, gets the
			// spell icon. This relies on Awake having instantiated the icons.
			if (Entity.IsA(type, EntityType.Unit)) {
				m_activePopCapIcon = UnitPopCapIcon;
			} else if (Entity.IsA(type, EntityType.Tower)) {
				m_activePopCapIcon = TowerPopCapIcon;
			} else if (Entity.IsA(type, EntityType.Trap)) {
				m_activePopCapIcon = TrapPopCapIcon;
			} else {
				m_activePopCapIcon = SpellPopCapIcon;
			}

			m_activePopCapIcon.SetActive(true);
		}

		public void SetSpawnCost(int spawnCost) {
			SetSpawnCost(spawnCost.ToString());
		}

		public void SetSpawnCost(string spawnCost) {
			SpawnCostText.text = spawnCost;
		}

		public void FlashSpawnCostText() {
			// A call during a flash neither restarts nor extends it.
			if (m_isSpawnCostFlashing) {
				return;
			}

			m_isSpawnCostFlashing       = true;
			m_totalSpawnCostFlashRemaining    = TotalFlashLength;
			m_singleSpawnCostFlashRemaining = SingleFlashLength;
			SpawnCostText.color         = FlashColor;
		}

		public bool IsSpawnCostFlashing() {
			return m_isSpawnCostFlashing;
		}

		public void SetSpawnCostTextColor(Color color) {
			SpawnCostText.color = color;
		}

		/// <summary>
		/// Restores the color captured in Awake, which is also the color a finished flash returns
		/// to.
		/// </summary>
		public void ResetSpawnCostTextColor() {
			SpawnCostText.color = m_spawnCostColor;
		}

		public void SetPopCap(int popcap) {
			SetPopCap(popcap.ToString());
		}

		public void SetPopCap(string popcap) {
			PopCapText.text = popcap;
		}

		public void SetPopCapInfinite() {
			PopCapText.text = "<sprite=0 tint=1>"; // infinity sign b/c this card can be spammed	
		}

		public void FlashPopCapText() {
			if (m_isPopCapFlashing) {
				return;
			}

			m_isPopCapFlashing      = true;
			m_totalPopCapFlashRemaining   = TotalFlashLength;
			m_singlePopCapFlashRemaining  = SingleFlashLength;
			PopCapText.color        = FlashColor;
		}

		public bool IsPopCapFlashing() {
			return m_isPopCapFlashing;
		}

		public void SetPopCapTextColor(Color color) {
			PopCapText.color = color;
		}

		public void ResetPopCapTextColor() {
			PopCapText.color = m_popCapColor;
		}

		public void SetLevelData(int level, float progress) {
			m_level         = level;
			m_levelProgress = progress;
		}

		public void UpdateLevelStars() {
			int totalStars    = LevelStars.Length;
			// The fill value spans all stars: with three stars, level 1 and progress 0.5 give (1 +
			// 0.5) / 3 = 0.5, and level 3 or more caps at 1. Only the star at min(level, stars -
			// 1) is shown, which is index 1 here.
			float adjustedVal = Mathf.Min((m_level + m_levelProgress) / totalStars, 1.0f);
			int starIndex     = Mathf.Min(m_level, totalStars - 1);

			m_levelStarMaterials[starIndex].SetFloat("_UnitLevel", adjustedVal);

			for(int i = 0; i < totalStars; ++i) {
				LevelStars[i].SetActive(i == starIndex);
			}
		}

		public void UpdateLevelInfo(int level, float progress) {
			// Indexes the material directly by level with no clamping, so level must be below the
			// number of stars.
			m_levelStarMaterials[level].SetFloat("_UnitLevel", progress);
		}

		public GameObject GetGameObject() {
			return gameObject;
		}

		public void EnableStarContainer() {

		}
	}
}
