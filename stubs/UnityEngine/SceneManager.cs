// Stand-in for Unity's scene loading (not the real engine): the host registers how each scene is built.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    public static readonly List<Action> scenesInBuild = new(); // host: builds each scene

    public static void LoadScene(int sceneBuildIndex)
    {
        // Loads at once; Unity loads next frame.
        GameObject.scene.Clear();
        MonoBehaviour.routines.Clear();
        scenesInBuild[sceneBuildIndex]();
    }
}
