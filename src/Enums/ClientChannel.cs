/*
 * Client channel, Web or Mobile; an unset value reads as Web.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum ClientChannel
{
    Web = 0,
    Mobile = 1
}
