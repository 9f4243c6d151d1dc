/*
 * Hosts one Lua script per component, each in its own LuaEnv. Start builds a table whose metatable
 * sends missing keys to the global table, so globals the script writes stay in that table while
 * shared globals remain readable. It then sets self and the injected components, runs the script
 * in that table and fetches Start, Update, Tick and OnDestroy. Update calls the Lua Update every
 * frame and about once a second steps the env with luaEnv.Tick and calls the Lua and C# Tick.
 */
using UnityEngine;
using XLua;


[System.Serializable]
public class LuaBindObj
{
    public ComponentType Type;
    public string Name;
    public Component Component;
}

public class XluaBehaviour : MonoBehaviour
{
    //集中管理LuaEnv
    public TextAsset luaScript;
    public LuaBindObj[] injections;

    private LuaEnv luaEnv;

    //垃圾回收
    private float lastGCTime = 0;
    private const float GCInterval = 1;//1 second 

    // Lua代码里对应的方法 
    private System.Action luaStart;
    private System.Action luaUpdate;
    private System.Action luaTick;
    private System.Action luaOnDestroy;

    protected LuaTable scriptEnv;

    public virtual void Start()
    {
        luaEnv = new LuaEnv();
        scriptEnv = luaEnv.NewTable();

        // 为每个脚本设置一个独立的环境,可一定程度上防止脚本间全局变量、函数冲突
        var meta = luaEnv.NewTable();
        meta.Set("__index", luaEnv.Global);
        scriptEnv.SetMetaTable(meta);
        meta.Dispose();

        //关联对象、绑定物体自身作为self
        scriptEnv.Set("self", this);

        //注入
        foreach (var injection in injections)
        {
            // Each injection shows up in the script under its Name, and a later duplicate Name
            // overwrites the earlier one.
            scriptEnv.Set(injection.Name, injection.Component);
        }

        //索引
        luaEnv.DoString(luaScript.text, luaScript.name, scriptEnv);

        //从lua里获取方法
        this.scriptEnv.Get("Start", out luaStart);
        this.scriptEnv.Get("Update", out luaUpdate);
        this.scriptEnv.Get("Tick", out luaTick);
        this.scriptEnv.Get("OnDestroy", out luaOnDestroy);

        //调用
        luaStart?.Invoke();
    }

    public virtual void Update()
    {
        luaUpdate?.Invoke();
        // E.g. with lastGCTime at 0, the first tick runs on the first Update after Time.time
        // passes 1 second; the C# Tick runs even when luaEnv is null.
        if (Time.time - lastGCTime > GCInterval)
        {
            if (luaEnv != null)
            {
                luaEnv.Tick();
                luaTick?.Invoke();
            }
            Tick();
            lastGCTime = Time.time;
        }
    }

    public virtual void Tick()
    {

    }

    /// <summary>
    /// The delegates and the script table are released before the env that owns them is disposed.
    /// </summary>
    public virtual void OnDestroy()
    {
        luaOnDestroy?.Invoke();
        luaOnDestroy = null;
        luaUpdate = null;
        luaStart = null;
        luaTick = null;
        if (scriptEnv != null)
        {
            scriptEnv.Dispose();
        }

        injections = null;

        if (luaEnv != null)
        {
            luaEnv.Dispose();
        }
        luaEnv = null;
    }
}
