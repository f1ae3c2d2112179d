/*
 * Scene singleton for formations. Awake instantiates every prefab in Formations as a child and
 * caches each one's Formation component under the prefab's name. GetFormation and GetBestFormation
 * read that cache, so they only work after Awake has run. GetFormationSlow instead searches the
 * prefab array and returns the prefab's own component, not the cached instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RALRENOR.Units {
  public class FormationManager : MonoBehaviour
  {
    public GameObject[] Formations;

    private Dictionary<string, Formation> m_formations;

    public static FormationManager Instance { get; private set; }

    public void Awake() {
      Instance = this;
      _cacheFormations();
    }

    public Formation GetFormation(string formationName) {
      if(!m_formations.ContainsKey(formationName)) {
        Debug.LogError("Asking for a formation that doesn't exist" );
        return null;
      }

      return m_formations[formationName];
    }

    public Formation GetFormationSlow(string formationName) {
      var go = Formations.FirstOrDefault(f => f.name == formationName);
      return go != null ? go.GetComponent<Formation>() : null;
    }

    /// <summary>
    /// Returns the first cached formation whose point count equals numUnits exactly, with
    /// dictionary order deciding between equal counts. For example, 5 units against formations of 4
    /// and 6 points gives null.
    /// </summary>
    public Formation GetBestFormation( int numUnits ) {
      foreach(var kvPair in m_formations) {
        if(kvPair.Value.GetNumPoints() == numUnits )
        {
          return kvPair.Value;
        }
      }
      return null;
    }

    private void _cacheFormations() {
      m_formations = new Dictionary<string, Formation>();

      for( int i=0; i < Formations.Length; ++i )
      {
        if(Formations[i] == null)
        {
          // A null slot aborts caching with an exception instead of being skipped.
          throw new Exception("Not a valid formation in formation manager" );
        }
        string key = Formations[i].name;

        GameObject formationInstance = GameObject.Instantiate(Formations[i]);
        formationInstance.transform.SetParent(transform);
        Formation formation = formationInstance.GetComponent<Formation>();
        if(formation == null)
        {
          throw new Exception("Formation in formation manager has no Formation component on it" );
        }
        // Two prefabs with the same name make Add throw, because keys must be unique.
        m_formations.Add(key, formation);
      }
    }
  }
}
