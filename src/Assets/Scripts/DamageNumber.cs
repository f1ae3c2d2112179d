/*
 * Floating combat text that shows a damage or healing amount, colours it by size and sets its font
 * size from a curve. SetDamageNumber sets the colour, text and size. SetBasePos stores a slightly
 * jittered anchor, which LateUpdate adds to the position each frame after turning the text to
 * match the camera's orientation.
 */
using UnityEngine;
using TMPro;

public class DamageNumber : MonoBehaviour 
{
    Vector3 m_basePos;

    public AnimationCurve SizeIncrease;
    public float MaxDamage = 50.0f;
    public float Randomness = 0.1f;
    public Color LowDamageColor = new Color(242f / 255f, 227f / 255f, 28f / 255f);
    public float MediumDamageThreshold = 20.0f;
    public Color MediumDamageColor = new Color(242f / 255f, 100f / 255f, 28f / 255f);
    public float HighDamageThreshold = 40.0f;
    public Color HighDamageColor = new Color(242f / 255f, 50f / 255f, 28f / 255f);
    public Color HealingColor = new Color(12f / 255f, 235f / 255f, 4f / 255f);

    Transform m_cameraTransform;
    TextMeshProUGUI m_textMesh;

    void Start()
    {
        // Camera.main is read only once, so a camera that replaces it later is not followed.
        m_cameraTransform = Camera.main.transform;
    }

    void Update()
    {
        // Copies the camera's rotation instead of pointing at the camera's position, so every
        // number stays parallel to the view plane.
        transform.LookAt(transform.position + m_cameraTransform.rotation * Vector3.forward, m_cameraTransform.rotation * Vector3.up);
    }

    void LateUpdate()
    {
        transform.LookAt(transform.position + m_cameraTransform.rotation * Vector3.forward, m_cameraTransform.rotation * Vector3.up);

        // Rotate the position around the vertical axis by the camera's yaw, then offset by the base position
        Quaternion cameraRotation = Quaternion.Euler(0, m_cameraTransform.eulerAngles.y, 0);
		transform.position = cameraRotation * transform.position;
        transform.position += m_basePos;

    }

    public void SetDamageNumber(float num, bool healing = false)
    {
		if (m_textMesh == null)
            m_textMesh = GetComponent<TextMeshProUGUI>();

        if (m_textMesh != null)
        {
			// Healing overrides the thresholds. With the defaults, 25 damage is at least
			// MediumDamageThreshold 20 but below HighDamageThreshold 40, so it gets
			// MediumDamageColor.
			if (healing)
            {
                m_textMesh.color = HealingColor;
            }
			else if (num >= HighDamageThreshold)
			{
				m_textMesh.color = HighDamageColor;
			}
			else if (num >= MediumDamageThreshold)
            {
				m_textMesh.color = MediumDamageColor;
            }
            else
            {
				m_textMesh.color = LowDamageColor;
            }

            // Shown value is ten times the amount: 2.34 becomes 23.4 + 0.5, which truncates to 23,
            // and 0.01 rounds to 0 and is raised to 1. Any amount at or below 0.000001, including
            // negatives, shows "0".
            if (num > 0.000001f)
            {
                // Round half up
                int displayNum = (int)((num * 10.0f) + 0.5f);
                // Never show zero for a positive amount
                if (displayNum == 0)
                    displayNum = 1;
				m_textMesh.text = healing ? "+" + displayNum.ToString() : displayNum.ToString();
            }
            else
            {
				m_textMesh.text = "0";
            }

            // The clamp affects only the font size, not the text already set. For example, 100
            // damage with MaxDamage 50 evaluates the curve at 1.
            if (num > MaxDamage)
                num = MaxDamage;
            // Below 2 the font size is left unchanged.
            if (num >= 2.0f)
                m_textMesh.fontSize = SizeIncrease.Evaluate(num / MaxDamage);
        }
    }

    public void SetBasePos(Vector3 pos)
    {
        m_basePos = pos;
        // Offsets x and z each by a random amount between -Randomness/2 and Randomness/2. With the
        // default 0.1, each axis moves by up to 0.05.
        m_basePos.x  += Random.value * Randomness - (Randomness / 2);
        m_basePos.z  += Random.value * Randomness - (Randomness / 2);
    }
}
