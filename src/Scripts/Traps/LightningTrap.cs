/*
 * Trap that strikes lightning when triggered. On the server it deals the fixed
 * UnitAttackStrengthMax damage to every opposing unit whose circle overlaps the trap's radius,
 * then shows the bolt. Clients show the bolt too. On a non-master client whose owner is the local
 * human player, the client also predicts kills in order to award an achievement. The bolt is built
 * from a prefab, running from a point 60 units above the trap down to the trap or to a given
 * destination.
 */
using UnityEngine;
using RALRENOR.Entities;
using DigitalRuby.ThunderAndLightning;
using RALRENOR;
using RALRENOR.Achievement;
using Sirenix.OdinInspector;
using RALRENOR.Units;

namespace RALRENOR
{
    public class LightningTrap : Trap
    {
        public GameObject LightningPrefab;
        public GameObject LightningParticleEffect;
        public float ExtraRadiusCheck;

        GameObject lightningSource;

        public override void Awake()
        {
            base.Awake();

            _setType( EntityType.LightningTrap );
        }

        protected override void _onTriggeredServer()
        {
            //Apply damage to any units
            God opponent = OwnerGod.GetOpponent();

            //Lightning does capped damage
            EntityManager.Instance.MapEntitiesOfGodWithinRange( opponent, GetPos(), m_radius + ExtraRadiusCheck, entity => {
                bool overlapping = MathUtil.OverlappingCircleCheck( GetPos(), m_radius, entity.GetPos(), entity.Radius );
                if( overlapping ) {
                    // Every unit that is hit takes the same damage, however far it is from the
                    // centre.
                    float damage = CurrentBattleStats.UnitAttackStrengthMax;

                    entity.TakeDamage( OwnerGod, GetPos(), damage, DealsExplosive(), m_radius, CurrentBattleStats.ExplosiveForce, GetSpecificEntityType() );
                }
            }, EntityType.Unit, filter: _unitTrapFilter );

            _createLightningStrike();
        }

        protected override void _onTriggeredClient()
        {
            _createLightningStrike();

            // Kill prediction runs only on non-master clients whose owner is the local human
            // player; the server path above does not count achievements.
            if( !PhotonNetwork.isMasterClient && OwnerGod.IsLocalPlayer() && !OwnerGod.IsAI() ) {
                God opponent = OwnerGod.GetOpponent();

                EntityManager.Instance.MapEntitiesOfGodWithinRange( opponent, GetPos(), m_radius + ExtraRadiusCheck, entity => {
                    if( MathUtil.OverlappingCircleCheck( GetPos(), m_radius, entity.GetPos(), entity.Radius ) ) {
                        float damage = CurrentBattleStats.UnitAttackStrengthMax;
                        Unit u = entity as Unit;
                        // A kill is counted when the unit is alive and its health is at most the
                        // damage. The cast relies on the query passing only EntityType.Unit
                        // entities.
                        if( !u.IsDead() && u.Health <= damage ) {
                            RALRENOR.Achievement.AchievementManager.Instance.ClientAddLightningTrapKill();
                        }
                    }
                }, EntityType.Unit );
            }
        }

        [ButtonAttribute]
        public void TestLightning()
        {
            _createLightningStrike();
        }

        void _createLightningStrike( GameObject destination = null )
        {
            GameObject lightningInstance = GameObject.Instantiate( LightningPrefab );
            // The bolt is kept across scene loads and is not parented to the trap.
            GameObject.DontDestroyOnLoad( lightningInstance );

            LightningBoltPrefabScript lightningScript = lightningInstance.GetComponent<LightningBoltPrefabScript>();

            GameObject lightningSource = new GameObject( "LightningSource" );
            lightningSource.transform.SetParent( lightningInstance.transform );
            // The source sits 60 units straight above the trap, so the bolt always comes down
            // vertically onto its destination.
            lightningSource.transform.position = gameObject.transform.position + new Vector3( 0, 60, 0 );
            lightningScript.Source = lightningSource;

            if( destination == null ) {
                GameObject lightningDest = new GameObject( "LightningDestination" );
                lightningDest.transform.SetParent( lightningInstance.transform );
                lightningDest.transform.position = gameObject.transform.position;
                lightningScript.Destination = lightningDest;
            }
            else {
                lightningScript.Destination = destination;
            }

            lightningScript.Camera = Camera.main;
            // ManualMode with a single Trigger call fires one bolt instead of repeating.
            lightningScript.ManualMode = true;
            lightningScript.Trigger();
            if( LightningParticleEffect ) {
                // The particle effect is placed at the bolt's destination, which is the trap
                // itself unless a destination was passed in.
                var position = lightningScript.Destination.transform.position;
                GameObject.DontDestroyOnLoad( GameObject.Instantiate( LightningParticleEffect, position, Quaternion.identity ) );
            }

            _playAudioHook( Audio.TrapAudioPlayer.Hook.Trigger );
        }

        protected override void _onResetClient()
        {
            base._onResetClient();
            // On the client, the reset is marked finished as soon as the base reset returns.
            _onTrapResetFinished();
        }
    }
}
