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
}
