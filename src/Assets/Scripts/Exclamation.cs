/*
 * Exclamation marker that turns about the vertical axis to face the main camera and fires Open or
 * Close animator triggers. A flag stops repeated Show or Hide calls from firing the trigger again.
 */
using UnityEngine;

public class Exclamation : MonoBehaviour
{
    Animator m_animator;
    Transform m_cameraTransform;

    bool m_bVisible;


    void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_bVisible = false;
        m_cameraTransform = Camera.main.transform;
    }

    void Update()
    {
        Vector3 diff = m_cameraTransform.position - transform.position;
        // Dropping the height difference keeps the marker upright.
        diff.y = 0;

        transform.forward = diff.normalized;
    }

    public void Show()
    {
        if (m_bVisible)
            return;
        m_animator.SetTrigger("Open");
        m_bVisible = true;
    }

    public void Hide()
    {
        if (!m_bVisible)
            return;
        m_animator.SetTrigger("Close");
        m_bVisible = false;
    }

    public bool Visible
    {
        get { return m_bVisible; }
    }
}
