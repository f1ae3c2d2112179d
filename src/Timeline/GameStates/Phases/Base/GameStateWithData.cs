/*
 * Base for game states that keep a timer and report a time.
 */
namespace RALRENOR
{
  public abstract class GameStateWithData : GameStates.GameState
  {
    protected float m_timer;

    public abstract float GetTime();
  }
}
