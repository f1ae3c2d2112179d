/*
 * Tower that spawns a unit at intervals while its owner is fighting and the tower is not
 * destroyed. Update adds to a timer until it passes MinionSpawnTime, then sets a trigger, and
 * every frame after that tries to spawn until a spawn succeeds. The same timer drives the lantern
 * glow and the scale of an effect object. Spawned units are tagged with this crypt's ID, which is
 * built from its NetId once the gods are ready. A lifecycle callback resets the timer whenever an
 * entity with that tag spawns.
 */
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.OptNet;
using RALRENOR.Entities;
using UnityEngine;

public class RisenCrypt : Tower
{
	public Entity UnitToSpawn;
	public List<Transform> SpawnPositions;
	public Renderer LanternRenderer;
	public GameObject EffectToScale;
	public float EffectMinScale, EffectMaxScale;
	private float m_spawnTimer = 0;
	private string m_cryptID;
	private string m_unitName;
	private string m_spreadsheetNameToUse;
	private bool m_spawnSkeletonTrigger = false;
	private MaterialSwapper m_swapper;
	private Material m_mat;

    private EntityCallback m_entityCallback;

    public override void Awake()
	{
		base.Awake();

		_setType( EntityType.RisenCrypt );
		// UnitToSpawn must be assigned, because its SpreadsheetName is read here during Awake.
		m_unitName = UnitToSpawn.SpreadsheetName;

        m_swapper = new MaterialSwapper();
        if(LanternRenderer != null)
		{
			m_swapper.SetMaterialInstance(LanternRenderer);
			m_mat = LanternRenderer.sharedMaterial;
		}

		// EffectToScale must also be assigned, since Awake and Update both set its scale.
		EffectToScale.transform.localScale = new Vector3(EffectMinScale, EffectMinScale, EffectMinScale);

		//Resets the crypt's timer when a unit spawned by this crypt appears
		m_entityCallback = new EntityCallback(
			Entity.EntityCallbackType.SPAWN,
			( Entity entity, float value ) =>
			{
				// Only units whose PopCapTag equals this crypt's ID reset the timer, so units from
				// other crypts do not affect it. The callback is created here but registered only
				// in OnSpawned.
				if (entity.PopCapTag.Equals(m_cryptID))
				{
					m_spawnTimer = 0;
					m_spawnSkeletonTrigger = false;
				}
			},
			EntityType.Any
		);
	}

	public override void OnReset(bool reincarnated)
	{
		base.OnReset(reincarnated);

		m_spawnTimer = 0;
		m_spawnSkeletonTrigger = false;

		EntityManager.Instance.RemoveEntityLifecycleCallback(m_entityCallback, EntityType.Any);
	}

	public override void OnSpawned(Region region)
	{
		base.OnSpawned(region);

		// The callback is registered for Skeleton entities.
		EntityManager.Instance.AddEntityLifecycleCallback(m_entityCallback, EntityType.Skeleton);
	}

	public override void Update()
	{
		base.Update();

		if (OwnerGod != null && OwnerGod.IsFighting && IsDestroyed() == false)
		{
			if (m_spawnSkeletonTrigger == false)
			{
				// The timer is compared before it is increased, so the trigger sets on the first
				// frame after the timer has passed MinionSpawnTime. While the trigger is set, the
				// timer stops growing.
				if (m_spawnTimer > CurrentBattleStats.MinionSpawnTime)
				{
					m_spawnSkeletonTrigger = true;
				}
				else
				{
					m_spawnTimer += Time.deltaTime;
				}
			} else {
                _trySpawnSkeleton();
            }

            // With MinionSpawnTime 10 and a timer of 4, percentage is 0.4, so the glow is 0.4 and
            // the scale is 40% of the way from min to max. It stays at 1 while a spawn is pending.
            var percentage = Mathf.Clamp(m_spawnTimer / CurrentBattleStats.MinionSpawnTime, 0f, 1f);
            if (m_mat)
			{
				m_mat.SetFloat("_Glow", percentage);
			}

			var scale = Mathf.Lerp(EffectMinScale, EffectMaxScale, percentage);
			EffectToScale.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	private void _trySpawnSkeleton()
	{
		// Only a crypt owned by the local player or the AI spawns. Any other copy resets its timer
		// each time it triggers, so its glow simply cycles.
		if (OwnerGod.IsLocalPlayer() || OwnerGod.IsAI())
		{
            bool masterClient = PhotonNetwork.isMasterClient;
            // When the owner is at MinionSpawnCap, the trigger stays set and the spawn is retried
            // every frame until the count drops.
            if (OwnerGod.GetUnitCount(m_spreadsheetNameToUse) < CurrentBattleStats.MinionSpawnCap)
			{
				// The integer overload of Random.Range excludes its maximum, so any index of
				// SpawnPositions can be chosen; the list must not be empty.
				int randomNum = UnityEngine.Random.Range(0, SpawnPositions.Count);
				Transform spawnPosition = SpawnPositions[randomNum];

				//In case we are spawning a unit near the edge, this code will check that position and if it's not in
				//the map it'll use the crypt's position instead. Slight offset, but only needs to happen rarely
				if (RegionManager.Instance.GetRegionUnderPoint(spawnPosition.position) == null)
                {
					spawnPosition = transform;
                }

				int numToSpawnPerCrypt = 1;
				EntitySpawnOptions spawnOptions = new EntitySpawnOptions(UnitToSpawn, spawnPosition.position);
				spawnOptions.NumToSpawn = numToSpawnPerCrypt;
				spawnOptions.PopCapTag = m_cryptID;
                // The master client draws a server net ID and other clients draw a client ID. A
                // non-master client then reports the spawn through ClientSpawnSpecialUnits with
                // the same NetId.
                spawnOptions.NetId = masterClient ? NetManager.Instance.AssignNetIdForServer(spawnOptions.NumToSpawn) : NetManager.Instance.AssignNetIdForClient(spawnOptions.NumToSpawn);
				EntityManager.Instance.SpawnEntities( OwnerGod, spawnOptions, null );

				//spawned, reset timer
				m_spawnSkeletonTrigger = false;
				m_spawnTimer = 0;

				if (!masterClient)
				{
					OwnerGod.ClientSpawnSpecialUnits(spawnOptions.NetId, UnitToSpawn.gameObject.name, spawnPosition.position, 1);
				}
			}
		}
		else
		{
			m_spawnSkeletonTrigger = false;
			m_spawnTimer = 0;
		}
	}

	protected override void _godsReadyCallback()
	{
		base._godsReadyCallback();
		m_cryptID = "crypt" + NetId.ToString();
		// For example, a unit name "Skeleton" and NetId 42 give "skeletoncrypt42". This
		// lower-cased name is what the cap check counts against.
		m_spreadsheetNameToUse = m_unitName + m_cryptID;
		m_spreadsheetNameToUse = m_spreadsheetNameToUse.ToLower();
	}

	protected override void _switchToDestroyedState()
	{
		// The ambient effect object is destroyed before the base class switches to the destroyed
		// state.
		AmbientEffectManager effectManager = GetComponentInChildren<AmbientEffectManager>();
		if (effectManager)
		{
			Destroy(effectManager.gameObject);
		}
		base._switchToDestroyedState();
	}
}
