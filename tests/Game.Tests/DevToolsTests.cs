using UnityEngine;
using Xunit;

public class DevToolsTests : EngineTest
{
    [Fact]
    public void Test1LogsEachLifecycleCallInOrder()
    {
        var go = new GameObject("Test1");
        go.AddComponent<Test1>();
        EngineHost.Frames(2);
        go.SetActive(false);
        Object.Destroy(go);
        EngineHost.Frame();

        Assert.Equal(new[] { "OnEnable", "Start", "OnDisable", "OnDestroy" }, Log);
        Assert.True(go == null);
    }

    [Fact]
    public void TestFloatAnimaFloatsItsObjectDownAndBackForever()
    {
        var go = new GameObject("Float");
        go.AddComponent<TestFloatAnima>();
        EngineHost.Frames(61);
        Assert.Equal(-8f, go.transform.localPosition.y, 2);
        EngineHost.Frames(60);
        Assert.Equal(0f, go.transform.localPosition.y, 2);
        EngineHost.Frames(30);
        Assert.Equal(-4f, go.transform.localPosition.y, 2);
    }
}
