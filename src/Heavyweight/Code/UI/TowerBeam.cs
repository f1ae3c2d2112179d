/*
 * Vertical beam between two points: it sits at the higher point and its Y scale equals the height
 * gap. For example, src y 10 and dst y 4 give position src and scale.y 6; equal heights pick dst
 * with scale.y 0.
 */
using UnityEngine;

public class TowerBeam : MonoBehaviour
{
    public void SetEndPoints(Vector3 vSrc, Vector3 vDst)
    {
        float heightDelta = Mathf.Abs(vSrc.y - vDst.y);

        if (vSrc.y > vDst.y)
        {
            this.transform.position = vSrc;
        }
        else
        {
            this.transform.position = vDst;
        }

        Vector3 currScale = this.transform.localScale;

        currScale.y = heightDelta;

        this.transform.localScale = currScale;
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
