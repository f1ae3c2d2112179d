/*
 * World-space health bar that keeps facing the camera and rescales with distance through
 * DistanceScaler. Outside VR it copies the camera's orientation; in VR it only turns about the
 * vertical axis. SetHealthAsPercentage sets the bar's width, and SetColor tints the bar and the
 * optional backing.
 */
using RALRENOR;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.UI;

public partial class TowerHealthBar : MonoBehaviour
{
    public Image HealthBarGUI;
    public MeshRenderer BackingRenderer;
    public DistanceScaler DistanceScaler;

    public bool FullBillboard = false;

    private Transform m_cameraTransform;

    private void Awake()
    {
        m_cameraTransform = Camera.main.transform;

        if (BackingRenderer != null)
        {
            m_currColor = BackingRenderer.material.color;
        }

        // Overrides the inspector value: full billboarding is used only when not in VR mode.
        FullBillboard = !BootstrapMainUI.Instance.isVRMode;
    }

    private void Update()
    {
        if (FullBillboard)
        {
            // Aligns forward with the camera's view direction, then flips it so the bar's front
            // faces back at the camera.
            transform.LookAt(transform.position + m_cameraTransform.rotation *
                             Vector3.forward, m_cameraTransform.rotation * Vector3.up);
            transform.forward *= -1f;
        }
        else
        {
            Vector3 vecToCam = m_cameraTransform.position - transform.position;

            // Dropping the height difference keeps the bar upright and turns it only about the
            // vertical axis.
            vecToCam.y = 0;
            transform.forward = vecToCam;
        }

        float dist = Vector3.Distance(m_cameraTransform.position, transform.position);
        float scale = DistanceScaler.GetScale(dist);
        transform.localScale = Vector3.one * scale;
    }

    public void SetHealthAsPercentage(float fPercent)
    {
        Vector3 scale = HealthBarGUI.rectTransform.localScale;

        // Takes a fraction: 0.5 halves the bar's width and 1 is full width.
        scale.x = fPercent;

        HealthBarGUI.rectTransform.localScale = scale;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetColor(Color color)
    {
        // Skips the material and image writes when the colour is unchanged.
        if (m_currColor != color)
        {
            if (BackingRenderer != null)
            {
                BackingRenderer.material.color = color;
            }

            HealthBarGUI.color = color;

            m_currColor = color;
        }
    }
}
