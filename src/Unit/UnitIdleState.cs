/*
 * Unit states share a base that stores the owning unit. The idle state plays the idle animation
 * and stops pathing on entry, and does nothing on update or exit.
 */
using UnityEngine;

namespace RALRENOR.Units.States
{
  public abstract class UnitBaseState : Entities.AI.FSM.IState
  {
    protected Unit m_unit;

    public abstract void OnEnter();
    public abstract void OnUpdate(float delta);
    public abstract void OnExit();

    protected UnitBaseState(Unit unit)
    {
      m_unit = unit;
    }
  }

  public class UnitIdleState : UnitBaseState
  {
    private static int s_idleHash = 2081823275;

    public UnitIdleState(Unit unit) : base(unit) { }

    public override void OnEnter()
    {
      m_unit.Renderer.SetAnim(s_idleHash);
      m_unit.PathStop();
    }

    public override void OnUpdate(float delta) { }

    public override void OnExit() { }
  }
}
