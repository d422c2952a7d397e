/*
 * Lists connection kinds, with 0 as Invalid so that an unset value matches no real kind.
 */
namespace Scenes.ConnectionScreen
{
    public enum ConnectionType
    {
        Invalid = 0,
        Singleplayer = 1,
        LocalHost = 2,
        Steam = 3
    }
}
