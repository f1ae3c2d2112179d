/*
 * Each frame turns the skull about the vertical axis to face the main camera, which is cached in
 * Awake.
 */
using UnityEngine;

public class TowerSkull : MonoBehaviour
{
    public MeshRenderer SkullRenderer;

    private Transform m_cameraTransform;

    private void Awake()
    {
        m_cameraTransform = Camera.main.transform;
    }

    private void Update()
    {
        Vector3 vecToCam = m_cameraTransform.position - transform.position;

        vecToCam.y = 0;
        transform.forward = vecToCam.normalized;
    }
}
