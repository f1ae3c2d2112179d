/*
 * Drives the 2D card info bar through the same interface as the 3D bar, using UI text and Image
 * fill instead of instanced meshes and materials. Its flash timers work like the 3D version,
 * except that a per-field swapped flag decides the next color instead of a color comparison.
 * Pop-cap flashing also tints PopCapIcon. Level stars form a row in which earlier stars are full
 * and the current one fills to the stored progress; SetLevelData must be called before
 * UpdateLevelStars.
 */
using RALRENOR.Entities;
using TMPro;
using RALRENOR;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR {
	// This is a better version of ChooserWidgetElementType2D that does everything using a single transform and can be shared between 2D and 3D widgets
	// 2D legacy version of the above class
	public partial class ChooserWidgetElementInfoBar2D : MonoBehaviour, IChooserWidgetElementInfoBar {
		public TMP_Text SpawnCostTextFirst;  // left most TMP text on the card
		public TMP_Text PopCapTextFirst;    // right most TMP text on the card
		public TMP_Text PopCapIcon;    // right most TMP text on the card - gets colored as well

		[Header("Pop Cap Icons")]
		public Sprite UnitPopCapIcon;
		public Sprite TowerPopCapIcon;
		public Sprite TrapPopCapIcon;
		public Sprite SpellPopCapIcon;

		public Sprite[]		NumberSprites;
		public GameObject	LevelContainer;
		public Image[]		LevelStars;

		public float TotalFlashLength;
		public float SingleFlashLength;

		private int   m_level;
		private float m_levelProgress;

	    private float     m_totalSpawnCostFlashRemaining;
		private float     m_singleSpawnCostFlashRemaining;

	    private float     m_totalPopCapFlashRemaining;
	    private float     m_singlePopCapFlashRemaining;

		private bool      m_spawnCostColorSwapped = false;
		private bool      m_popCapColorSwapped    = false;

	    private bool 	  m_isSpawnCostFlashing    = false;
	    private bool 	  m_isPopCapFlashing       = false;

		void Awake() {
			// set the initial colors for the text
			m_initialSpawnCostColor = SpawnCostTextFirst.color;
			m_initialPopCapColor    = PopCapTextFirst.color;

			// Stars start hidden; UpdateLevelStars decides which ones appear.
			for(int i = 0; i < LevelStars.Length; ++i) {
				LevelStars[i].gameObject.SetActive(false);
			}
		}

		void Update() {
			float deltaTime = Time.deltaTime;

			// flash timer stuff
			if (m_isSpawnCostFlashing == true){
				m_totalSpawnCostFlashRemaining -= deltaTime;

				if(m_totalSpawnCostFlashRemaining <= 0.0f) {
					m_isSpawnCostFlashing               = false;
					// Resetting the swap flag makes the next flash begin from the same phase.
					m_spawnCostColorSwapped             = false;
					SpawnCostTextFirst.color            = m_initialSpawnCostColor;

				} else {
					m_singleSpawnCostFlashRemaining -= deltaTime;
					if (m_singleSpawnCostFlashRemaining <= 0.0f) {
						// The flag flips first, so the first toggle goes to the initial color and
						// the next back to FlashColor; a color set mid-flash through
						// SetSpawnCostTextColor is overwritten at the next toggle either way.
						m_spawnCostColorSwapped = !m_spawnCostColorSwapped;
						m_singleSpawnCostFlashRemaining = SingleFlashLength;
						SpawnCostTextFirst.color            = (m_spawnCostColorSwapped) ? m_initialSpawnCostColor : FlashColor;
					}
				}
			}

			if (m_isPopCapFlashing == true) {
				m_totalPopCapFlashRemaining -= deltaTime;

				if(m_totalPopCapFlashRemaining <= 0.0f) {
					m_isPopCapFlashing                  = false;
					m_popCapColorSwapped                = false;
					PopCapTextFirst.color               = m_initialPopCapColor;
					PopCapIcon.color                    = m_initialPopCapColor;

				} else {
					m_singlePopCapFlashRemaining -= deltaTime;
					if (m_singlePopCapFlashRemaining <= 0.0f) {
						m_popCapColorSwapped = !m_popCapColorSwapped;
						m_singlePopCapFlashRemaining = SingleFlashLength;
						PopCapTextFirst.color               = (m_popCapColorSwapped) ? m_initialPopCapColor : FlashColor;
						// PopCapIcon follows the text color so the icon and the number flash
						// together.
						PopCapIcon.color                    = (m_popCapColorSwapped) ? m_initialPopCapColor : FlashColor;
					}
				}
			}
		}

		public void FlashPopCapText() {
			// Ignored while a flash is running; the timer is not restarted.
			if (m_isPopCapFlashing == true) {
				return;
			}

			m_isPopCapFlashing = true;

			m_totalPopCapFlashRemaining           = TotalFlashLength;
			m_singlePopCapFlashRemaining          = SingleFlashLength;

			PopCapTextFirst.color                      = FlashColor;
			PopCapIcon.color                           = FlashColor;
		}

		public void FlashSpawnCostText() {
			if (m_isSpawnCostFlashing == true) {
				return;
			}

			m_isSpawnCostFlashing = true;

			m_totalSpawnCostFlashRemaining          = TotalFlashLength;
			m_singleSpawnCostFlashRemaining         = SingleFlashLength;

			SpawnCostTextFirst.color                = FlashColor;
		}

		public GameObject GetGameObject() {
			return gameObject;
		}

		public bool IsPopCapFlashing() {
			return m_isPopCapFlashing;
		}

		public bool IsSpawnCostFlashing() {
			return m_isSpawnCostFlashing;
		}

		public void SetLevelData(int level, float progress) {
			m_level = level;
			m_levelProgress = progress;
		}
		
		public void SetPopCap(int popcap) {
			PopCapTextFirst.text = StringUtil.ToString(popcap);
		}

		public void SetPopCapInfinite() {
			PopCapTextFirst.text = "<sprite=0 tint=1>"; // infinity sign b/c this card can be spammed
		}

		public void SetPopCapTextColor(Color color) {
			PopCapTextFirst.color = color;
			PopCapIcon.color      = color;
		}

		public void ResetPopCapTextColor() {
			PopCapTextFirst.color = m_initialPopCapColor;
			PopCapIcon.color      = m_initialPopCapColor;
		}

		public void SetSpawnCost(int spawnCost) {
			SpawnCostTextFirst.text = spawnCost.ToString();
		}

		public void SetSpawnCostTextColor(Color color) {
			SpawnCostTextFirst.color = color;
		}

		public void ResetSpawnCostTextColor() {
			SpawnCostTextFirst.color = m_initialSpawnCostColor;
		}

		public void SetType(EntityType type) {
			// not used (but is for the 3D version)
		}

		public void UpdateLevelInfo(int level, float progress) {
		}

		public void UpdateLevelStars() {
			int totalStars    = LevelStars.Length;
			// With three stars, level 1 and progress 0.4, starIndex is 1: star 0 is filled to 1,
			// star 1 to 0.4 and star 2 is hidden. Levels past the last star clamp to it, and that
			// star then shows the raw progress rather than a full fill.
			int starIndex     = Mathf.Min(m_level, totalStars - 1);

			// Update the image of the current star to the appropriate level value
			LevelStars[starIndex].fillAmount = m_levelProgress;
			
			for(int i = 0; i < totalStars; ++i) {
				LevelStars[i].gameObject.SetActive(i <= starIndex);

				// Set the previous stars in the chain to be completely full
				if(i < starIndex) { LevelStars[i].fillAmount = 1.0f; }
			}
		}

		public void EnableStarContainer() {
			LevelContainer.gameObject.SetActive(true);
		}
	}
}
