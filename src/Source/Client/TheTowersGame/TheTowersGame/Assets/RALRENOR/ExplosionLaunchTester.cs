/*
 * An editor test rig that throws a chosen list of units with Rigidbody.AddExplosionForce from this
 * transform and then puts them back. _fillLists caches each unit's Rigidbody and starting position
 * in lists parallel to UnitsToLaunch; it runs on Start and whenever Update sees the list's count
 * change. LaunchUnits turns pathing off and makes the bodies dynamic before applying force.
 * ReplaceUnits reverses those steps and restores the cached positions. The selected-gizmo view
 * draws the range and red lines to units inside it.
 */
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.Units;
using Sirenix.OdinInspector;

/// <summary>
/// A silly little tester script to help see the physics outcomes of
/// varying different damage types.
/// </summary>
public class ExplosionLaunchTester : MonoBehaviour
{
    /// ::::: Options ::::: ///
    public float ForceApplied;
    public bool ExplosiveDamage;
    /// <summary>
    /// Radius for both the explosion force and the gizmo sphere; units farther away than this
    /// receive no force.
    /// </summary>
    public float Range;
    public ForceMode ForceModeToUse;
    public List<Unit> UnitsToLaunch;



    /// ::::: Internals ::::: ///
    private int m_currUnits;
    /// <summary>
    /// Indexed in step with UnitsToLaunch, so m_unitRigids[i] and m_originPositions[i] belong to
    /// UnitsToLaunch[i].
    /// </summary>
    private List<Rigidbody> m_unitRigids;
    private List<Vector3> m_originPositions;

    #region MonoBehaviorLifecycle

    public void Start()
    {
        _fillLists();
    }

    public void Update()
    {
        // Only a change in count triggers a rebuild; replacing an entry in place leaves the cached
        // entries as they were.
        if (UnitsToLaunch.Count != m_currUnits) _fillLists();
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Vector3 pos = transform.position;
        Gizmos.DrawWireSphere(pos, 0.05f);
        Gizmos.DrawWireSphere(pos, Range);

        for (int i = 0; i < UnitsToLaunch.Count; ++i)
        {
            Gizmos.color = Color.red;
            Vector3 target = UnitsToLaunch[i].transform.position;
            // Compares squared distances to avoid a square root. With Range 2 the limit is 4, so a
            // unit 1.5 away (2.25) gets a line.
            if ((target - pos).sqrMagnitude <= (Range * Range))
            {
                Gizmos.DrawLine(pos, target);
            }
        }
    }

    #endregion

    [Button]
    public void LaunchUnits()
    {
        for (int i = 0; i < UnitsToLaunch.Count; ++i)
        {
            Rigidbody r = m_unitRigids[i];
            UnitsToLaunch[i].PathDisable();

            //important for physics functionality
            r.isKinematic = false;
            // Continuous detection keeps fast-thrown units from passing through thin colliders;
            // ReplaceUnits sets Discrete back.
            r.collisionDetectionMode = CollisionDetectionMode.Continuous;

            // An upwardsModifier of 2 shifts the apparent blast point so the units are lifted as
            // they are thrown.
            r.AddExplosionForce(ForceApplied, transform.position, Range, 2f, ForceModeToUse);
        }
    }

    [Button]
    public void ReplaceUnits()
    {
        for (int i = 0; i < UnitsToLaunch.Count; ++i)
        {
            Rigidbody r = m_unitRigids[i];
            UnitsToLaunch[i].PathEnable();

            r.collisionDetectionMode = CollisionDetectionMode.Discrete;
            // The body is made kinematic again before the position is restored, so physics does
            // not move it afterwards.
            r.isKinematic = true;

            UnitsToLaunch[i].transform.position = m_originPositions[i];
            // Rotation resets to identity because only positions are cached.
            UnitsToLaunch[i].transform.rotation = Quaternion.identity;
        }
    }

    private void _fillLists()
    {
        // With an empty UnitsToLaunch, the previous lists are left as they were.
        if (UnitsToLaunch.Count > 0)
        {
            if(m_unitRigids != null)  m_unitRigids.Clear();
            else m_unitRigids = new List<Rigidbody>();
            
            if(m_originPositions != null) m_originPositions.Clear();
            else m_originPositions = new List<Vector3>();
            
            for (int i = 0; i < UnitsToLaunch.Count; ++i)
            {
                m_unitRigids.Add(UnitsToLaunch[i].GetComponent<Rigidbody>());
                m_originPositions.Add(UnitsToLaunch[i].transform.position);
            }
        }

        //we do this pass again to know if we messed up
        //basically ensure that all units have a Rigidbody assigned
        if (m_unitRigids != null && UnitsToLaunch.Count != m_unitRigids.Count)
        {
            Debug.LogError("Added at least one unit with no rigidbody, stahp!");
        }

        // Update compares against this stored count to decide when to rebuild.
        m_currUnits = UnitsToLaunch.Count;
    }
}
