/*
 * Tracker icon for one FlagTower: each frame it reads the linked tower's health and sets the
 * foreground fill, and a click asks the tower to move the camera to it. SwapToDestroyed and
 * SwapToFull switch the icon images, and Unlink stops tracking.
 */
using RALRENOR;
using UnityEngine;
using UnityEngine.UI;

public class TowerTrackerUI : MonoBehaviour
{
    public Image TowerBG;
    public Image TowerFG;
    public Image TowerDestroyed;

    private FlagTower m_flagTower;
    private float m_health;

    private void Awake()
    {
        Button btn = GetComponent<Button>();

        if (btn)
        {
            btn.onClick.AddListener(OnButtonClick);
        }
    }

    private void Update()
    {
        if (m_flagTower == null || m_flagTower.IsDestroyed())
        {
            return;
        }

        m_health = m_flagTower.Health;

        // The fill is current health over original health, so 250 of 1000 gives 0.25.
        float fNewPercent = m_health/m_flagTower.GetOriginalHealth();

        SetTowerHealthRemaining(fNewPercent);
    }

    public void SetTowerHealthRemaining(float ratio)
    {
        // Requires a tower set through SetFlagTower; once the tower reports destroyed, the fill
        // keeps its last value.
        if (!m_flagTower.IsDestroyed())
        {
            TowerFG.fillAmount = ratio;
        }
    }

    public void SwapToDestroyed()
    {
        TowerDestroyed.gameObject.SetActive(true);
        TowerBG.gameObject.SetActive(false);
        TowerFG.gameObject.SetActive(false);
    }

    public void SwapToFull()
    {
        TowerDestroyed.gameObject.SetActive(false);
        TowerBG.gameObject.SetActive(true);
        TowerFG.gameObject.SetActive(true);
        TowerBG.fillAmount = 1.0f;
        TowerFG.fillAmount = 1.0f;
    }

    public void Unlink()
    {
        m_flagTower = null;
    }

    public void OnButtonClick()
    {
        Debug.Log("#2d_ui_test# Pressing tower button");
        if (m_flagTower != null)
        {
            m_flagTower.MoveCameraToTower();
        }
    }

    public void SetFlagTower(RALRENOR.FlagTower tower)
    {
        m_flagTower = tower;
    }
}
