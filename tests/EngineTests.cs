using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The stand-in engine rules that the game's results rest on.</summary>
public class EngineTests : GameTest
{
    class Waiter : MonoBehaviour
    {
        public bool scaledDone, realtimeDone;
        public IEnumerator Scaled() { yield return new WaitForSeconds(0.1f); scaledDone = true; }
        public IEnumerator Realtime() { yield return new WaitForSecondsRealtime(0.1f); realtimeDone = true; }
    }

    [Fact]
    public void ScaledWaitsStopWithTimeButRealtimeWaitsDoNot()
    {
        var w = Make<Waiter>();
        w.StartCoroutine(w.Scaled());
        w.StartCoroutine(w.Realtime());
        Time.timeScale = 0;
        Engine.Run(20);
        Assert.True(w.realtimeDone);
        Assert.False(w.scaledDone);
        Time.timeScale = 1;
        Engine.Run(10);
        Assert.True(w.scaledDone);
    }

    [Fact]
    public void InstantiatePointsInnerReferencesAtTheClone()
    {
        var fade = Make<ScreenFade>("Fade");
        var root = Make<GameManager>("Root");
        fade.transform.SetParent(root.transform, false);
        root.screenFade = fade;
        var clone = Object.Instantiate(root.gameObject).GetComponent<GameManager>();
        Assert.NotSame(fade, clone.screenFade);
        Assert.Same(clone.transform.Find("Fade").GetComponent<ScreenFade>(), clone.screenFade);
    }

    [Fact]
    public void DestroyedObjectEqualsNull()
    {
        var go = new GameObject("gone");
        Object.Destroy(go);
        Engine.Step();
        Assert.True(go == null);
        Assert.False(go);
    }

    [Fact]
    public void SceneLoadKeepsOnlyDontDestroyOnLoadObjects()
    {
        var kept = new GameObject("kept");
        Object.DontDestroyOnLoad(kept);
        var dropped = new GameObject("dropped");
        SceneManager.LoadScene("Next");
        Engine.Step();
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.True(kept != null);
        Assert.True(dropped == null);
    }

    [Fact]
    public void SortedRaycastReturnsNearestFirstWithinTheMask()
    {
        GameObject Block(string name, float z, string layer)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.transform.position = new Vector3(0, 0, z);
            go.AddComponent<BoxCollider>();
            return go;
        }
        var far = Block("far", 5, "Terrain");
        var near = Block("near", 2, "MovingEnemy");
        Block("other layer", 1, "Projectile");
        var hits = new RaycastHit[4];
        int n = Util.SortedRaycastNonAlloc(Vector3.zero, Vector3.forward, hits, 10, Util.shootableMask);
        Assert.Equal(2, n);
        Assert.Same(near, hits[0].collider.gameObject);
        Assert.Same(far, hits[1].collider.gameObject);
        Assert.Equal(1.5f, hits[0].distance, 3);
    }
}
