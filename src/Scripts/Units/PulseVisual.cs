/*
 * Drives an expanding, fading ring for a unit effect. Setup reads the FX quality setting, turns on
 * one of two visuals, turns off the other and drops its reference; on the projector path it also
 * clones the material. Pulse restarts growth from zero. Each Update then grows the radius at a
 * curve-shaped speed and fades alpha by a second curve. Once the radius passes the maximum, it
 * stops and shrinks the visual to a tiny size. Setup must run before Pulse and Update.
 */
using UnityEngine;

namespace RALRENOR.Units
{
  [System.Serializable]
  public class PulseVisual
  {
      [UnityEngine.Serialization.FormerlySerializedAs( "HealingWaveProjector" )]
      public Projector HighQualityProjector;

      [UnityEngine.Serialization.FormerlySerializedAs( "HealAOE" )]
      public GameObject LowQualityObject;

      public float PulseSpeed = 1f;
      public AnimationCurve FadeOutCurve;
      public AnimationCurve SpeedSlowCurve;

      public float CurrentRadius { get; private set; }
      public bool Pulsing { get; private set; }

      float m_currentPulseSpeed;
      Material m_HealAOEMaterial;
      float m_maxRadius;

      /// <summary>
      /// Used instead of zero both at Setup and after a pulse ends, so the idle visual is shrunk to
      /// a near-zero size rather than deactivated.
      /// </summary>
      const float RETURN_TO_ZERO_SIZE = 0.01f;

      public void Setup( float maxRadius )
      {
          m_currentPulseSpeed = PulseSpeed;
          _setupEffects();
          // This runs before m_maxRadius is assigned, which is fine because _scaleHeal never reads
          // it.
          _scaleHeal( RETURN_TO_ZERO_SIZE );
          m_maxRadius = maxRadius;
      }

      public void Pulse()
      {
          Pulsing = true;
          CurrentRadius = 0;
      }

      public void Update()
      {
          float dt = Time.deltaTime;

          if( Pulsing )
          {
              // The ratio uses the radius from before this step, so both curves are sampled
              // between 0 and 1. m_maxRadius must be positive, or this divides by zero.
              float radiusRatio = CurrentRadius / m_maxRadius;
              // Example: PulseSpeed 1, curve value 1, dt 0.5 and max 2 give radii 0.5, 1.0, 1.5
              // and 2.0, then 2.5, which passes the maximum and ends the pulse; 2.0 alone does not
              // end it because the test is strictly greater.
              CurrentRadius += m_currentPulseSpeed * SpeedSlowCurve.Evaluate( radiusRatio ) * dt;

              if( CurrentRadius > m_maxRadius )
              {
                  // No alpha is written on the finishing step, so the last fade value stays on the
                  // material while the visual drops to RETURN_TO_ZERO_SIZE.
                  Pulsing = false;
                  CurrentRadius = RETURN_TO_ZERO_SIZE; // scale down slightly
              }
              else
              {
                  float fade = FadeOutCurve.Evaluate( radiusRatio );
                  _alphaHeal( fade );
              }

              _scaleHeal( CurrentRadius );
          }
      }

      void _setupEffects()
      {
          // Only high and low are matched; any other quality value leaves both visuals as they
          // were.
          switch( LocalSettings.GraphicsData.fxQlty )
          {          
          case SSTP.GraphicsSettingsData.FXQuality.high:
              {
                  // High quality falls back to the renderer path when no projector is assigned.
                  if( HighQualityProjector )
                  {
                      _setupProjector();
                  }
                  else
                  {
                      _setupRenderer();
                  }
              }
              break;
          case SSTP.GraphicsSettingsData.FXQuality.low:
              {
                  _setupRenderer();
              }
              break;
          }
      }

      void _setupRenderer()
      {
          if( HighQualityProjector )
          {
              HighQualityProjector.gameObject.SetActive( false );
          }
          // Nulling the reference makes _scaleHeal and _alphaHeal skip the projector from then on;
          // _setupProjector does the same for LowQualityObject.
          HighQualityProjector = null;
          LowQualityObject.gameObject.SetActive( true );

          MaterialSwapper materialSwapper = new MaterialSwapper();
          Renderer renderer = LowQualityObject.GetComponent<Renderer>();
          materialSwapper.SetMaterialInstance( renderer );
          // The material is read back after the swapper call, so alpha writes go to whatever
          // material that call left on the renderer.
          m_HealAOEMaterial = renderer.sharedMaterial;
      }

      void _setupProjector()
      {
          HighQualityProjector.gameObject.SetActive( true );
          if( LowQualityObject )
          {
            LowQualityObject.gameObject.SetActive( false );
          }
          LowQualityObject = null;
          // The Material copy constructor duplicates the asset, so alpha changes reach only this
          // projector.
          HighQualityProjector.material = new Material( HighQualityProjector.material );
      }

      void _scaleHeal( float scale )
      {
          if( HighQualityProjector )
          {
              // A projector's orthographic size is half its height, so the radius maps onto it
              // directly.
              HighQualityProjector.orthographicSize = scale;
          }

          if( LowQualityObject )
          {
              // The object is scaled by the diameter: radius 1.5 gives (3, 3, 1), with Z kept at
              // 1.
              LowQualityObject.transform.localScale = new Vector3( scale * 2, scale * 2, 1f );
          }
      }

      void _alphaHeal( float alpha )
      {
          if( HighQualityProjector )
          {
              // The value comes straight from FadeOutCurve, so the curve's output range sets the
              // alpha range.
              HighQualityProjector.material.SetFloat( "_Alpha", alpha );
          }

          if( LowQualityObject )
          {
            m_HealAOEMaterial.SetFloat( "_Alpha", alpha );
          }
      }
  }
}
