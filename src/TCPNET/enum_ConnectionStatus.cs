/*
 * Names five connection states, NULL through Error, as enum values.
 */
namespace TCPNET
{
    public enum enum_ConnectionStatus
    {
        NULL,
        Waiting,
        Connected,
        Logout,
        Error
    }
}
