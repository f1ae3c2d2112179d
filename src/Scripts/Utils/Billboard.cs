using UnityEngine;
#if USE_I2_PRO
using I2.Loc;
#endif

namespace RALRENOR
{
    public class Billboard : MonoBehaviour
    {
        public bool OnlyAlongY;
        public bool InvertedDirection;
        public void Update()
        {
            if (Camera.main == null)
            {
                return;
            }

            if (OnlyAlongY)
            {
                Vector3 dir = Camera.main.transform.position - transform.position;

                if (InvertedDirection)
                {
                    dir = -dir;
                }
                
                dir.y = 0;
                dir.Normalize();
                transform.forward = dir;
            }
            else
            {
                if (InvertedDirection)
                {
                    transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Vector3.up);
                }
                else
                {
                    transform.rotation = Quaternion.LookRotation(Camera.main.transform.position - transform.position, Vector3.up);
                }
            }
        }
    }
}
