using UnityEngine;

public class TestDestruction : MonoBehaviour
{

    public float DelayTime = 5.0f;
    public float KillTime = 5.0f;
    float currTime = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
        // Whichever of DelayTime and KillTime is shorter decides when the object goes.
        Destroy(this.gameObject, DelayTime);
    }

    // Update is called once per frame
    void Update()
    {
        currTime += Time.deltaTime;

        if(currTime > KillTime)
        {
            Destroy(this.gameObject);
        }
        
    }
}
