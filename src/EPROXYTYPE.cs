/// <summary>
/// Identity of a data proxy.
/// </summary>
public enum EPROXYTYPE
{
    ProxyNetData,
    ProxyPlayer,
    ProxyGame,
    ProxyTask,
    ProxyCoupon,
    ProxyMathWorld,
}
