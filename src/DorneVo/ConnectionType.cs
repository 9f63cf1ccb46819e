/*
 * The four services a connection can go through, numbered 0 to 3.
 */
namespace DorneVo
{
    public enum ConnectionType
    {
        FACEBOOK,
        GAME_CENTER,
        GOOGLE_PLAY,
        KONGREGATE
    }
}
