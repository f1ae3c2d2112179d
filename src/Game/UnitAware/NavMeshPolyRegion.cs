/*
 * Approximates a circle on the navmesh as a polygon whose vertices are pulled in wherever the
 * navmesh blocks the way from the centre. IsPointInside then tests positions against that polygon
 * in the XZ plane.
 */
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Units
{
  public class NavMeshPolyRegion
  {
    private Vector2[] m_poly;
    private float m_y;

    public NavMeshPolyRegion(Vector3 center, float radius, int sides)
    {
      m_y = center.y;
      m_poly = new Vector2[sides];

      //create a circle of given radius from the given center vector
      for(int i = 0; i < sides; i++)
      {
        // With 4 sides the step is PI/2, so vertices lie at 0, 90, 180 and 270 degrees, starting
        // along +Z.
        float angleBetweenPoints = 2f * Mathf.PI / sides;
        float angle = i * angleBetweenPoints;

        Vector3 newPoint = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * radius;
        NavMeshHit hit;
        Vector3 navPoint = center + newPoint;
        // A hit means the straight path to the vertex leaves walkable area, so the vertex moves to
        // the hit point.
        if(NavMesh.Raycast(center, navPoint, out hit, PathUtil.FilterSmallWalkable))
        {
          navPoint = hit.position;
        }

        m_poly[i] = new Vector2(navPoint.x, navPoint.z);
      }
    }

    public bool IsPointInside(Vector3 pos)
    {
      return MathUtil.IsPointInPolygon(m_poly, new Vector2(pos.x, pos.z));
    }

    public void DrawGizmos()
    {
    }
  }
}
