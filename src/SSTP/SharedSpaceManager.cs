namespace SSTP
{
/// <summary>
/// The scene-wide manager of the space the players share (the realm and the arenas). The localization parameters
/// ask for it before they name the players in their seats.
/// </summary>
public class SharedSpaceManager : SingletonBehaviour<SharedSpaceManager>
{
}
}
