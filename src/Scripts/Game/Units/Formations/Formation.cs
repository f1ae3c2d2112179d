/*
 * Describes a formation as the set of points taken from this transform's active children.
 * RefreshFormationPoints records each child's local position and, for children after the first,
 * that child's world-space offset from the first point. Points are turned into world space through
 * the transform, or through a caller-supplied matrix, so Orient or SetRotation turns the whole
 * formation at once. Start fills the point cache, which GetNumPoints and the point getters read.
 */
using System.Collections.Generic;
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR.Units {
  public class Formation : MonoBehaviour {
    [HideInInspector]
    public int PrefferedAgentType;
    [HideInInspector]
    public int FallbackAgentType;
    [HideInInspector]
    public List<Vector3> Offsets;
    public bool LockDebugVisuals;
    public bool RotateFormationWithCommander;
    public bool AlwaysObeyCommander;
    public bool TillDeathDoWePart;//once we've broken formation, we won't try to reform.
    public float CatchUpSpeedRatio;
    public float LineUpOffset;
    public float CatchUpDistanceCutoff;
    public float AllowedLookAheadDistance = 0.5f;
    public float FormationDisbandDistance;
    public float SlowDownAmount;
    public bool SnapRotAboveValue = true;
    public bool NeverLookBack;
    public enum PreferredSpawnTarget {
      Entity,
      Tower,
      Unit,
    }
    public PreferredSpawnTarget SpawnTarget;


    //cache the formation points
    private List<Vector3> m_formationPoints;

    public void Start() {
      RefreshFormationPoints();
    }

    /// <summary>
    /// With LockDebugVisuals set, the gizmos are drawn at all times; otherwise they are drawn only
    /// while the object is selected.
    /// </summary>
    public void OnDrawGizmos() {
      if (LockDebugVisuals) {
        _drawDebugVisuals();
      }
    }

    public void OnDrawGizmosSelected() {
      if (!LockDebugVisuals) {
        _drawDebugVisuals();
      }
    }

    public int GetNumPoints() {
      return m_formationPoints.Count;
    }

    public void Orient(Vector3 forward) {
      transform.forward = forward;
    }

    /// <summary>
    /// Entity maps to both Unit and Tower; any value not listed falls back to EntityType.Any.
    /// </summary>
    public EntityType GetPrefferedSpawnTarget() {
      switch (SpawnTarget) {
        case PreferredSpawnTarget.Entity:
          return EntityType.Unit | EntityType.Tower;
        case PreferredSpawnTarget.Tower:
          return EntityType.Tower;
        case PreferredSpawnTarget.Unit:
          return EntityType.Unit;
        default:
          return EntityType.Any;
      }
    }

    public Vector3 GetPointWorldSpace(int index) {
      return transform.localToWorldMatrix.MultiplyPoint3x4(m_formationPoints[index]);
    }

    /// <summary>
    /// Places the given formation's point with a caller-supplied matrix instead of that formation's
    /// own transform.
    /// </summary>
    public static Vector3 GetPointWorldSpace(int index, Matrix4x4 m, Formation formationForPoints) {
      return m.MultiplyPoint3x4(formationForPoints.m_formationPoints[index]);
    }

    public void SetRotation(Quaternion rotation) {
      transform.rotation = rotation;
    }

    /// <summary>
    /// The lists are created on the first call and are cleared and refilled on later calls.
    /// Inactive children are skipped. Example: children at local (0,0,0) and (1,0,0) on an
    /// unrotated, unscaled transform give points for both and a single offset of (1,0,0).
    /// </summary>
    public void RefreshFormationPoints() {
      if (this.m_formationPoints == null) {
        this.m_formationPoints = new List<Vector3>();
        Offsets = new List<Vector3>();
      }
      m_formationPoints.Clear();
      Offsets.Clear();
      for (int i = 0; i < transform.childCount; i++) {
        var child = transform.GetChild(i);
        if (child.gameObject.activeSelf) {
          Vector3 child_pos_local = child.localPosition;
          m_formationPoints.Add(child_pos_local);
          if (i > 0) {
            //store the "distance" there is from first child to all the other children
            //so we can make sure the agents don't "clump" together.
            Offsets.Add(transform.localToWorldMatrix.MultiplyPoint3x4(child_pos_local) -
                        transform.localToWorldMatrix.MultiplyPoint3x4(m_formationPoints[0]));
          }
        }
      }
    }

    /// <summary>
    /// Points are refreshed before drawing, so edits to the children show at once. The blue ray
    /// uses a fixed world-forward direction of length 0.125, not the transform's forward.
    /// </summary>
    private void _drawDebugVisuals() {
      RefreshFormationPoints();
      Gizmos.color = Color.red;
      Gizmos.DrawSphere(transform.position, 0.01f);
      Gizmos.color = Color.yellow;
      for (int i = 0; i < m_formationPoints.Count; i++) {
        Gizmos.DrawSphere(transform.localToWorldMatrix.MultiplyPoint3x4(m_formationPoints[i]), 0.02f);
      }

      Gizmos.color = Color.blue;
      Gizmos.DrawRay(transform.position, (Vector3.forward / 8.0f));
    }
  }
}
