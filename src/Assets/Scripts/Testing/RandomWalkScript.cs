/*
 * Makes a NavMeshAgent wander. At Start, and whenever more than RecalcTime seconds pass, it picks
 * a random point within Radius of the object, finds a nearby navmesh point and sets it as the
 * destination. Start also starts the targeting reticle on WarBotVisuals when one is assigned. The
 * Odin Inspector buttons share one cube and set its rotation from two test transforms, showing how
 * quaternion order changes the result.
 */
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using UnityEngine;
using UnityEngine.AI;

public class RandomWalkScript : MonoBehaviour
{
    public float Radius = 5.0f;
    public float RecalcTime = 2.0f;
    public NavMeshAgent Agent;

    public Entity TargetEntity;
    public WarBotTargettingVisuals WarBotVisuals;

    private float m_currentTime;

    public GameObject ObjectToCreate;
    public Transform TestParentTransform;
    public Transform TestChildtransform;
    public Transform TrackingObject;

    void Start()
    {
        _recalcDestination();

        if(WarBotVisuals)
        {
            
            // Starts the reticle at the visuals' own position, with a 5-second time to target.
            WarBotVisuals.InitializeTargetting(WarBotVisuals.transform.position, TargetEntity, 5);
        }
    }

    // Update is called once per frame
    void Update()
    {
        m_currentTime += Time.deltaTime;

        // The timer resets only in _recalcDestination, so the destination changes every RecalcTime
        // seconds whether or not the agent has arrived.
        if(m_currentTime > RecalcTime)
        {
            _recalcDestination();
        }
    }

    private void _recalcDestination()
    {
        // A random heading about world up, times a distance up to Radius, gives a point in a flat
        // disc. For example, 90° and 3 gives 3 units along +x.
        Quaternion yRotateRandom = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);
        float dist = Random.Range(0, Radius);
        Vector3 vect = Vector3.forward;
        vect = yRotateRandom * vect;
        Vector3 newPos = transform.position + vect.normalized * dist;
        newPos.y += 0.5f;
        
        // Searches within Radius of the raised point for the nearest navmesh position.
        NavMesh.SamplePosition(newPos, out NavMeshHit hit, Radius, NavMesh.AllAreas);

        Agent.SetDestination(hit.position);
        m_currentTime = 0.0f;
    }

    /// <summary>
    /// One cube shared by all four buttons and created by whichever runs first. Its scale depends
    /// on which button created it: 1 or 0.1.
    /// </summary>
    private GameObject m_cubeCreated;

    Quaternion m_originalRotation;

    [Button]
    public void HowToQuaternion_PThenC()
    {
        if(m_cubeCreated == null)
        {
            m_cubeCreated = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_cubeCreated.transform.localScale = new Vector3(1,1,1);
        }

        // The product parent*child applies the child rotation first and then the parent's. CThenP
        // reverses the order, which gives a different result.
        m_cubeCreated.transform.rotation = TestParentTransform.rotation * TestChildtransform.rotation;
    }


    [Button]
    public void HowToQuaternion_CThenP()
    {
        if (m_cubeCreated == null)
        {
            m_cubeCreated = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_cubeCreated.transform.localScale = new Vector3(1, 1, 1);
        }
        m_cubeCreated.transform.rotation = TestChildtransform.rotation * TestParentTransform.rotation;
    }

    [Button]
    public void HowToQuaternion_C()
    {
        if (m_cubeCreated == null)
        {
            m_cubeCreated = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_cubeCreated.transform.localScale = new Vector3(1, 1, 1);
        }
        m_cubeCreated.transform.rotation = TestChildtransform.rotation;
    }


    /// <summary>
    /// Puts the cube under TestParentTransform at the child's world position, reparents the child
    /// under the cube keeping its world pose, snaps the child to the cube's origin, then points the
    /// cube at TrackingObject, which turns the child with it.
    /// </summary>
    [Button]
    public void AttemptToFix()
    {
        if (m_cubeCreated == null)
        {
            m_cubeCreated = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_cubeCreated.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        }
        // With worldPositionStays false, the cube keeps its local values, so its world pose
        // becomes relative to the parent until it is set below.
        m_cubeCreated.transform.SetParent(TestParentTransform, false);

        m_cubeCreated.transform.position = TestChildtransform.transform.position;
        TestChildtransform.SetParent(m_cubeCreated.transform, true);

        TestChildtransform.transform.localPosition = Vector3.zero;

        m_cubeCreated.transform.forward = (TrackingObject.position - m_cubeCreated.transform.position).normalized;

    }
}
