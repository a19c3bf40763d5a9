// The start: plays the Unity player's part. It builds scene 0 as the Unity scene file would hold it,
// runs the frames, hands the player's commands (one a line on standard input) to the scripts and
// prints the screen after each.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays a console session of the puzzle scene: LoadScene registers BuildScene as build index 0,
/// loads it and runs a first frame, then Main passes each input line to Run and prints Screen after
/// it. Run turns a command into held input, a mouse position, a typed text or a message to a
/// behaviour, and steps frames. Every frame goes through Frame, which shares clock and lastFrame,
/// so each frame lasts the real time since the previous one, including time spent waiting for
/// input. The tests call LoadScene, Run and Screen directly.
/// </summary>
public static class Program
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static TimeSpan lastFrame;

    [STAThread]
    static void Main()
    {
        bool quit = false;
        // Set when Application.Quit is called during a command, so the loop prints that screen and
        // then stops before reading another line.
        Application.quitting += () => quit = true;
        LoadScene();
        Console.WriteLine(Screen());
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // A command that names no active object, lacks a word or has a bad number throws here
            // and is reported; exceptions inside script methods are already caught and printed by
            // MonoBehaviour.Call.
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot do '" + line + "': " + e.Message);
            }
            Console.WriteLine(Screen());
        }
    }

    public static void LoadScene()
    {
        SceneManager.scenesInBuild.Clear();
        SceneManager.scenesInBuild.Add(BuildScene);
        SceneManager.LoadScene(0);
        Frame();
    }

    static void BuildScene()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().transform.localPosition = new(0, 0, -10);
        var manager = new GameObject("PuzzleManager").AddComponent<PuzzleManager>();
        manager._planeParent = manager.gameObject;
        manager._background = new GameObject("Background");
        manager._background.AddComponent<Renderer>();
        var prefabs = new GameObject("Prefabs");
        // An inactive parent hides the Plane template from Find and FindGameObjectsWithTag and
        // keeps its behaviours from getting Start or Update; copies placed under another parent
        // are active.
        prefabs.SetActive(false);
        manager._plane = Child(prefabs, "Plane");
        manager._plane.tag = "plane";
        manager._plane.AddComponent<Renderer>();
        // Screen prints a piece that lacks this component as home.
        manager._plane.AddComponent<PiecesDrag>();

        manager.StartCanvas = new GameObject("StartCanvas");
        Child(manager.StartCanvas, "InputFieldW").AddComponent<InputField>();
        Child(manager.StartCanvas, "InputFieldH").AddComponent<InputField>();
        manager.TimeCanvas = new GameObject("TimeCanvas");
        manager.timeText = Child(manager.TimeCanvas, "Text").AddComponent<Text>();
        manager.EndCanvas = new GameObject("EndCanvas");
        manager.endText = Child(manager.EndCanvas, "Text").AddComponent<Text>();
        manager.SetCanvas = new GameObject("SetCanvas");
        // Only StartCanvas starts active, so the first screen shows just it.
        foreach (var canvas in new[] { manager.TimeCanvas, manager.EndCanvas, manager.SetCanvas })
        {
            canvas.SetActive(false);
        }
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // one frame, as long as the real time since the last one
    static void Frame()
    {
        TimeSpan now = clock.Elapsed;
        Time.Step((float)(now - lastFrame).TotalSeconds);
        lastFrame = now;
    }

    public static void Run(string line)
    {
        // Words are split on single spaces: "type InputFieldH" has no third word, so that field is
        // set to an empty text.
        string[] word = line.Split(' ');
        switch (word[0])
        {
            case "type":
                GameObject.Find("StartCanvas/" + word[1]).GetComponent<InputField>().text = word.ElementAtOrDefault(2) ?? "";
                break;
            case "click":
                GameObject.Find("PuzzleManager").SendMessage(word[1]);
                break;
            case "key":
                // The key is held for this one frame only; the frame at the end of Run sees it
                // released.
                Input.heldKeys.Add((KeyCode)Enum.Parse(typeof(KeyCode), word[1]));
                Frame();
                Input.heldKeys.Clear();
                break;
            case "drag":
                // A drag takes three frames: a mouse-down over the piece, a move to the target
                // with the button held, and the release in the frame at the end of Run; keeping
                // the piece's z keeps the depth unchanged.
                Transform piece = GameObject.Find(word[1]).transform;
                Input.mousePosition = Camera.main.WorldToScreenPoint(piece.position);
                Input.heldMouseButtons.Add(0);
                piece.gameObject.SendMessage("OnMouseDown");
                Frame();
                Input.mousePosition = Camera.main.WorldToScreenPoint(new(float.Parse(word[2]), float.Parse(word[3]), piece.position.z));
                Frame();
                Input.heldMouseButtons.Clear();
                break;
            case "wait":
                Thread.Sleep(TimeSpan.FromSeconds(float.Parse(word[1])));
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                return;
        }
        Frame();
    }

    // the active canvases with their texts, the background, and each piece with its part of the picture
    public static string Screen()
    {
        string screen = "";
        foreach (string canvas in new[] { "StartCanvas", "TimeCanvas", "EndCanvas", "SetCanvas" }.Where(c => GameObject.Find(c)))
        {
            // A canvas without a Text child gives null, which concatenates as empty, so the line
            // reads "StartCanvas " with a trailing space.
            screen += canvas + " " + GameObject.Find(canvas + "/Text")?.GetComponent<Text>().text + "\n";
        }
        Vector3 scale = GameObject.Find("Background").transform.localScale;
        screen += "Background scale " + Numbers(scale.x, scale.y, scale.z) + "\n";
        foreach (GameObject piece in GameObject.FindGameObjectsWithTag("plane"))
        {
            Material material = piece.GetComponent<Renderer>().material;
            screen += piece.name + " at " + Numbers(piece.transform.position.x, piece.transform.position.y)
                + " shows " + Numbers(material.mainTextureOffset.x, material.mainTextureOffset.y)
                + " size " + Numbers(material.mainTextureScale.x, material.mainTextureScale.y)
                + (piece.GetComponent<PiecesDrag>() ? "" : " home") + "\n";
        }
        return screen;
    }

    /// <summary>
    /// Up to two decimals with trailing zeros dropped: 1/3 prints 0.33, 0.5 prints 0.5 and 1 prints
    /// 1.
    /// </summary>
    static string Numbers(params float[] numbers) => "(" + string.Join(", ", numbers.Select(n => n.ToString("0.##"))) + ")";
}
