/*
 * Maps world positions to game regions through a grid lookup built once at construction. Each
 * world grid point is sampled for the region under it and stored by grid cell, so any position in
 * a cell gets that cell's region. Cells with no stored region give null, which makes CanSpawn
 * false and GetRegionId -1.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using RALRENOR.Pathfinding;
using UnityEngine;

namespace RALRENOR.AI
{

    public class GameRegionManager : IRegionManager
    {
        public GameRegionManager( AIMap aiMap, IGroundTester groundTester )
        {
            m_aiMap = aiMap;

            var gridPoints = aiMap.GetAllWorldGridPoints( groundTester );
            for ( var i = 0; i < gridPoints.Count; ++i )
            {
                var worldGridPoint = gridPoints[i];
                var region = RegionManager.GetRegionUnderPoint( worldGridPoint, 16384 );
                var coord = aiMap.WorldToGrid( worldGridPoint );

                m_regionMap[coord] = region;
            }
        }

        public bool CanSpawn( IRegionOwner god, Vector3 pos )
        {
            var region = _getRegion( pos );
            if ( region == null ) return false;

            var regionGod = region.OwnerGod;
            // Spawning is allowed in an unowned region or in one owned by the same god ID.
            return regionGod == null || regionGod.GodID == god.GodID;
        }

        public int GetRegionId( Vector3 pos )
        {
            var region = _getRegion( pos );
            if ( region == null ) return -1;

            int id;
            if ( m_regionId.TryGetValue( region, out id ) ) return id;
            // IDs are handed out in order of first request: the first region asked about gets 0
            // and the next distinct one gets 1.
            return m_regionId[region] = m_regionId.Count;
        }

        private Region _getRegion( Vector3 pos )
        {
            var coord = m_aiMap.WorldToGrid( pos );
            Region region;
            if ( m_regionMap.TryGetValue( coord, out region ) ) return region;
            return null;
        }

        private AIMap m_aiMap;
        private Dictionary<VectorI2, Region> m_regionMap = new Dictionary<VectorI2, Region>();
        private Dictionary<Region, int> m_regionId = new Dictionary<Region, int>();
    }

}
