/*
 * Asset that maps a player index to team colours and to entity and attack layer numbers. The layer
 * masks are converted into lists of layer numbers, indexed like the mask lists. This happens
 * lazily on first lookup and again whenever the asset is validated in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/PlayerDataList")]
public class PlayerDataList : ScriptableObject
{
    public List<TeamColors> Colors;
    public List<LayerMask> EntityLayers;
    public List<LayerMask> AttackLayers;

    List<int> m_entityLayerIds;
    List<int> m_attackLayerIds;

    public Color GetColorByIndex(int playerIndex, TeamColors.ColorType t)
    {
        // Out-of-range indices get a random entry; the int form of Random.Range excludes its upper
        // bound, so indices 2 through Count - 2 can come up.
        if (playerIndex < 0 || playerIndex > Colors.Count - 1)
        {
            return Colors[Random.Range(2, Colors.Count - 1)].GetColorByType(t);
        }
        return Colors[playerIndex].GetColorByType(t);
    }

    /// <summary>
    /// No range check; an invalid index throws from the list indexer.
    /// </summary>
    public TeamColors GetTeamColors(int playerIndex) {
        return Colors[playerIndex];
    }

    public string GetTeamColorLoc(int playerIndex)
    {
        return Colors[playerIndex].TeamColorLoc;
    }

    public string GetPlayerColorLoc(int playerIndex)
    {
        return Colors[playerIndex].PlayerColorLoc;
    }

    public int GetEntityLayerByIndex(int playerIndex)
    {
        _checkAndParseLayersIds();

        if (playerIndex < 0 || playerIndex > m_entityLayerIds.Count - 1)
        {
            // Same random fallback as for colours, drawn over the entity layer list.
            return m_entityLayerIds[Random.Range(2, EntityLayers.Count - 1)];
        }
        return m_entityLayerIds[playerIndex];
    }

    public int GetAttackLayerByIndex(int playerIndex)
    {
        _checkAndParseLayersIds();

        if (playerIndex < 0 || playerIndex > m_attackLayerIds.Count - 1)
        {
            Debug.LogError("non-players should not ask for layers, playerIndex: " + playerIndex);
            // Indices without an attack layer get layer 0.
            return 0;
        }
        return m_attackLayerIds[playerIndex];
    }

    public void OnValidate() {
        _parseLayerIds();
    }

    void _checkAndParseLayersIds() {
        if (m_entityLayerIds == null || m_attackLayerIds == null) {
            _parseLayerIds();
        }
    }

    void _parseLayerIds() {

        m_entityLayerIds = new List<int>();
        for (int i = 0; i < EntityLayers.Count; ++i) {
            int layerId = ToLayer(EntityLayers[i]);
            m_entityLayerIds.Add(layerId);
        }
        m_attackLayerIds = new List<int>();
        for (int i = 0; i < AttackLayers.Count; ++i) {
            int layerId = ToLayer(AttackLayers[i]);
            m_attackLayerIds.Add(layerId);
        }
    }

    // http://answers.unity3d.com/questions/10019/convert-layermask-value-to-layer-number.html
    public static int ToLayer(int layerMask) {
        for (int i = 0; i < 32; ++i) {
            if ((layerMask & 1) == 1) {
                return i;
            }
            layerMask >>= 1;
        }
        Debug.LogError("could not find layerId for:" + System.Convert.ToString(layerMask, 2));
        return 0;
    }

}
