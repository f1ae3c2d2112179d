/*
 * Each frame copies the sibling Toggle's isOn into the Animator bool "On"; both components must be
 * on this GameObject.
 */
using RALRENOR;
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    private Animator m_animator;
    private Toggle m_toggle;

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_toggle = GetComponent<Toggle>();
    }

    private void Update()
    {
        m_animator.SetBool("On", m_toggle.isOn);
    }
}
