/*
 * On-screen cursor whose fill bar grows over FillTime seconds while Increment is called each frame
 * and flashes once it is full. SetFill keeps the stored fill and the bar image in step. Once the
 * fill reaches 1, each SetFill call counts down the flash timer and switches between ReadyColor
 * and FillColor every FlashTimer seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class ContextCursor : MonoBehaviour {
    public Image Fillbar;
    public float FillTime;
    public float FlashTimer;
    public Image Backgroundbar;
    public Image Border;

    private float m_fFill;
    private float m_fFlashTimer;
    private bool m_bFlash;

    private void Awake() {
        m_fFill = 0f;
        m_fFlashTimer = FlashTimer;
        Backgroundbar.color = BackgroundColor;
        Border.color = Border.color;
    }

    public void SetFill(float fFill) {
        m_fFill = fFill;
        Fillbar.fillAmount = fFill;
        if (IsFilled()) {
            m_fFlashTimer -= Time.deltaTime;
            if (m_fFlashTimer <= 0) {
                m_bFlash = !m_bFlash;
                m_fFlashTimer = FlashTimer;
            }
            if (m_bFlash) {
                Fillbar.color = ReadyColor;
                return;
            }
        }
        Fillbar.color = FillColor;
    }

    public void SetPos(Vector3 vPos) {
        transform.position = vPos;
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Increment() {
        // Example: with FillTime 2 at 60 fps, each call adds about 0.0083, so about 120 calls fill
        // the bar; the value is not capped at 1.
        float fFillPcnt = Time.deltaTime / FillTime;
        m_fFill += fFillPcnt;
        SetFill(m_fFill);
    }

    public void Reset() {
        m_fFill = 0;
        SetFill(m_fFill);
    }

    public bool IsFilled() {
        return (m_fFill >= 1.0f);
    }
}
