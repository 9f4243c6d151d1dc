/*
 * Base for the proxy classes: the constructor records the proxy type and calls the virtual Init,
 * which registers listeners once, guarded by _addListener, while End unregisters them. Because
 * Init runs from this constructor, derived overrides execute before any derived constructor body.
 */
using System;

public class ProxyBase : IDisposable
{
    protected EPROXYTYPE _proxyType;
    public EPROXYTYPE ProxyType
    {
        get
        {
            return _proxyType;
        }
    }

    protected bool _addListener;

    private ProxyBase() { }
    protected ProxyBase(EPROXYTYPE proxyType)
    {
        _proxyType = proxyType;
        Init();
    }

    protected virtual void Init()
    {
        AddListenering();
    }

    private void AddListenering()
    {
        if (!_addListener)
        {
            AddListener();
            _addListener = true;
        }
    }

    private void RemoveListenering()
    {
        if (_addListener)
        {
            ReleaseListener();
            _addListener = false;
        }
    }

    protected virtual void AddListener() { }
    protected virtual void ReleaseListener() { }

    protected virtual void End()
    {
        RemoveListenering();
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
