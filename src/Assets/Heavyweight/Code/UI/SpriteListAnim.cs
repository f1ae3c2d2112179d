/*
 * Animates by toggling GameObjects instead of swapping sprites: each prefab in Cells is
 * instantiated once under Target and sized to match it, and only the instance at the current frame
 * stays active. Update advances the frame index at FrameRate and wraps to zero past the last cell.
 * ResetCells destroys the instances, so the next _setCell builds a new set from Cells.
 */
using RALRENOR;
using UnityEngine;
using UnityEngine.UI;

public class SpriteListAnim : MonoBehaviour
{
    public Image Target;
    public float FrameRate = 2.0f;
    public GameObject[] Cells;
    
    private float m_time;
    private int m_frame;
    private GameObject[] m_prefabCells;

	// Use this for initialization
	public void Start ()
	{
        _setCell();

	}


    void _check()
    {
    }
	
	// Update is called once per frame
	public void Update ()
	{
	    var frameDt = 1.0f/FrameRate;
	    m_time += UnityEngine.Time.deltaTime;
        while (m_time > frameDt)
        {
            m_time -= frameDt;
            m_frame++;
            if (Cells == null || m_frame >= Cells.Length)
            {
                m_frame = 0;
            }
        }

	    _setCell();
	}

    public void ResetCells()
    {
        if (m_prefabCells != null)
        {
            for (var i = 0; i < m_prefabCells.Length; i++)
            {
                Destroy(m_prefabCells[i]);
            }
        }
        m_prefabCells = null;
        _setCell();

    }

    private void _setCell()
    {
        _check();
        
        // Instances are built lazily and only once, and m_prefabCells stays non-null until
        // ResetCells clears it; changes to Cells are not picked up until then.
        if (m_prefabCells == null && Cells != null && Cells.Length > 0)
        {
            m_prefabCells = new GameObject[Cells.Length];
            for (var i = 0; i < Cells.Length; ++i)
            {
                var instance = GameObject.Instantiate(Cells[i]);
                m_prefabCells[i] = instance;
                instance.transform.SetParent(Target.transform);
                instance.transform.SetIdentityLocal();
                instance.GetComponent<RectTransform>().sizeDelta = Target.GetComponent<RectTransform>().sizeDelta;
            }
        }

        if (m_prefabCells != null)
        {
            for (var i = 0; i < m_prefabCells.Length; ++i)
            {
                var go = m_prefabCells[i];
                if (go != null) {go.SetActive(i == m_frame);}
            }
        }

        _check();

    }

}
