/*
 * Tower that strikes enemies with instant lightning hits. On the master client, Update locks onto
 * an enemy unit or tower, counts down the attack interval and applies damage directly, then sends
 * the target position in a ShootAt RPC. Receivers play the visual in _rpcShootAt by firing the
 * next beam from a ring of lightning beams built in Awake. A radius indicator sized to the maximum
 * attack range is shown and hidden with the tactical view.
 */
using UnityEngine;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units;
using Sirenix.Utilities;

namespace RALRENOR {
public class ElectricityTower : Tower {
    public GameObject ProjectilePrefab;
    public GameObject DebugRangeVisualPrefab;
    public Transform ProjectileLaunchPoint;
    /// <summary>
    /// Selects the search in Update: an enemy unit found through the range query, or the closest
    /// enemy tower at any distance.
    /// </summary>
    public TargetType Target;
    public GameObject ExplosionPrefab;
    public GameObject LightningPrefab;

    /// <summary>
    /// An array of transforms representing points where lightening beams will be emitted from.
    /// </summary>
    public Transform[] LightningEmitters;

    public float ExplosionScale = 1f;
   
    /// <summary>
    /// Current target, held only on the host; it is cleared when destroyed or out of range, so the
    /// next frame searches again.
    /// </summary>
    private Entity m_thingLockedOnto;
    /// <summary>
    /// Seconds until the next shot; it is reset to TimeBetweenAttacksMax after every search, so the
    /// first shot at a new target waits a full interval.
    /// </summary>
    private float m_timer = 2;
    private RadiusIndicator m_radiusIndicator;
    private DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript[] m_lightningBeams;
    /// <summary>
    /// Index of the beam used by the next ShootAt, cycling over m_lightningBeams.
    /// </summary>
    private int m_nextBeam;

    public override void Awake() {
        base.Awake();
        _setType(EntityType.ElectricityTower);

        RALRENOR.Maps.MapConfig mapConfig = GameObject.FindObjectOfType<RALRENOR.Maps.Map> ().Config;
        // The indicator is optional per map; without a prefab the tactical view methods do
        // nothing.
        if (mapConfig.RadiusIndicatorPrefab != null) {
            GameObject radiusIndicator = GameObject.Instantiate<GameObject> (mapConfig.RadiusIndicatorPrefab);
            radiusIndicator.transform.SetParent (transform, false);
            // Placed 10 units above the tower and tilted 90 degrees about X, then sized to
            // UnitAttackMaxRange and hidden until ShowTacticalViewElements.
            radiusIndicator.transform.position = transform.position + new Vector3 (0, 10, 0);
            radiusIndicator.transform.rotation = Quaternion.Euler (new Vector3 (90, 0, 0));
            m_radiusIndicator = radiusIndicator.GetComponent<RadiusIndicator> ();
            m_radiusIndicator.SetRadius (CurrentBattleStats.UnitAttackMaxRange);
            m_radiusIndicator.Hide ();
        }

        // One beam per emitter, parented to it, in manual mode with no fixed destination, since
        // _rpcShootAt passes both endpoints to Trigger.
        m_lightningBeams = new DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript[LightningEmitters.Length];
        for (int i = 0; i < LightningEmitters.Length; i++) {
            GameObject l = GameObject.Instantiate (LightningPrefab) as GameObject;
            l.transform.SetParent (LightningEmitters[i].transform);
            l.transform.position = LightningEmitters[i].position;
            m_lightningBeams[i] = l.GetComponent<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript> ();
            m_lightningBeams[i].Source = l;
            m_lightningBeams[i].Destination = null;
            m_lightningBeams[i].ManualMode = true;
        }
    }

    public override void OnDestroy () {
        base.OnDestroy ();

        if (m_radiusIndicator && m_radiusIndicator.gameObject) {
            GameObject.Destroy (m_radiusIndicator.gameObject);
        }
    }

    /// <summary>
    /// Overriden update to control projectile firing
    /// </summary>
    public override void Update() {
        base.Update();

        // Targeting and damage run only on the master client while the tower stands, its owner is
        // fighting and an opponent exists; other machines only receive the RPC.
        if (PhotonNetwork.isMasterClient && !IsDestroyed () && OwnerGod.IsFighting && OwnerGod.GetOpponent ()) {
            if (m_thingLockedOnto == null || m_thingLockedOnto.IsDestroyed()) {
                if (Target == TargetType.Unit) {
                    // Unit mode passes the minimum range through the search parameters and the
                    // maximum range to the query.
                    EntityManager.WithinRangeParams withinRangeParams = new EntityManager.WithinRangeParams (false, GetAttackMinRangeAgainst (EntityType.Unit), alsoCheckTowerBase: false);
                    Entity closestEnemy = EntityManager.Instance.GetAnyEntityOfGodWithinRange (OwnerGod.GetOpponent(), transform.position, GetAttackMaxRangeAgainst (EntityType.Unit), withinRangeParams, EntityType.Unit);
                    if (closestEnemy != null) {
                        m_thingLockedOnto = closestEnemy;
                    }
                }
                else if (Target == TargetType.Tower) {
                    // Tower mode searches at infinite distance; the range check below then clears
                    // the lock if that tower fails WithinRange.
                    var closestTower = EntityManager.Instance.GetClosestEntityWithinRange(
                        OwnerGod.GetOpponent(),
                        GetPos(),
                        float.PositiveInfinity,
                        EntityType.Tower, new EntityManager.WithinRangeParams(false));
                        
                    if (closestTower != null)
                        m_thingLockedOnto = closestTower;
                }
                // Runs after every search, whether or not a target was found.
                m_timer = CurrentBattleStats.TimeBetweenAttacksMax;
            }

            if (m_thingLockedOnto != null && !m_thingLockedOnto.IsDestroyed()) {
                m_timer -= Time.deltaTime;
                if (m_timer <= 0) {
                    // The target position goes out to clients before the host applies damage.
                    _getRPCWriter((byte)ElectricityTowerRPC.ShootAt)
                    .WriteTargetPosition3d(m_thingLockedOnto.GetPos());
                    _sendRPC((byte)ElectricityTowerRPC.ShootAt);
                    float attackDmg = GetAttackDamageAgainst(m_thingLockedOnto);
                    // Damage lands at once; no projectile object is spawned for the hit.
                    m_thingLockedOnto.TakeDamage(OwnerGod, GetPos(), attackDmg, false);
                    m_timer = CurrentBattleStats.TimeBetweenAttacksMax;
                }
                // The lock is dropped after the shot check, so a target leaving range can still
                // take this frame's hit.
                if (!WithinRange(m_thingLockedOnto)) {
                    m_thingLockedOnto = null;
                }

            }
            else {
                m_thingLockedOnto = null;
            }

        }
    }

    public override void ShowTacticalViewElements() {
        if (m_radiusIndicator != null) {
            m_radiusIndicator.Show();
        }
    }

    public override void HideTacticalViewElements() {
        if (m_radiusIndicator != null) {
            m_radiusIndicator.Hide();
        }
    }

    /// <summary>
    /// Processes RPC events and overriden to add electricity tower specific ones.
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    protected override bool _onRPCEvent(byte eventId, GameNetReader data) {
        // Base tower RPCs are tried first; only ids the base does not consume are read as
        // ElectricityTowerRPC.
        if(base._onRPCEvent(eventId, data))
        {
            return true;
        }

        ElectricityTowerRPC eRPC = (ElectricityTowerRPC)eventId;
        switch(eRPC)
        {
            case ElectricityTowerRPC.ShootAt:
                _rpcShootAt(data.ReadTargetPosition3d());
                return true;
        }

        return false;
    }

    public void _rpcShootAt(Vector3 pos)
    {
        // Fires from the beam's own emitter position to the target and advances round-robin, e.g.
        // with three emitters the beams go 0, 1, 2, 0.
        m_lightningBeams[m_nextBeam].Trigger(m_lightningBeams[m_nextBeam].transform.position, pos);
        m_nextBeam++;
        m_nextBeam %= m_lightningBeams.Length;
        _rpcPlayHook(TowerAudioPlayer.Hook.ElectricZap);
    }

    public enum TargetType { Unit, Tower }
    private enum ElectricityTowerRPC : byte
    {
        ShootAt = 5,

        ELECTRICITY_TOWER_RPC_END,
        /// <summary>
        /// ELECTRICITY_TOWER_RPC_END is 6, so this count is 6 - 5 = 1.
        /// </summary>
        ELECTRICITY_TOWER_NUM_RPCs = ELECTRICITY_TOWER_RPC_END - ShootAt
    }
   
}
}
