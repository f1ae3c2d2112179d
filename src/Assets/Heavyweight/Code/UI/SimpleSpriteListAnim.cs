/*
 * Steps an Image through a sprite array at FrameRate cells per second, forward or backward,
 * wrapping at either end; Awake shows the starting cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleSpriteListAnim : MonoBehaviour
{
    public Image Target;
    public bool Reverse;
    public float FrameRate = 2.0f;
    public Sprite[] Cells;

    private float m_time;
    private int m_frame;

    public void Awake()
    {
        _setCell();
    }

    public void Update()
    {
        // Whole cells are consumed from accumulated time, so one slow frame can advance several
        // cells: at FrameRate 2 (0.5 s per cell), an accumulated 1.2 s advances two cells and
        // keeps 0.2 s.
        var frameDt = 1.0f/FrameRate;
        m_time += Time.deltaTime;
        while (m_time > frameDt)
        {
            m_time -= frameDt;

            if (Reverse)
            {
                m_frame--;
            }
            else
            {
                m_frame++;
            }

            if (Reverse)
            {
                if (Cells == null || m_frame < 0)
                {
                    m_frame = Cells.Length - 1;
                }
            }
            else
            {
                if (Cells == null || m_frame >= Cells.Length)
                {
                    m_frame = 0;
                }
            }
        }

        _setCell();
    }

    private void _setCell()
    {
        if (Cells != null && m_frame >= 0 && Cells.Length > m_frame)
        {
            Target.sprite = Cells[m_frame];
        }
    }
}
