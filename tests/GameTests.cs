// The jobs, played through the example's scene and commands; the Open dialog is Mono's real one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UnityEngine;
using Xunit;
using Application = System.Windows.Forms.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test reloads the scene first, because the scene, the coroutines, Time and Input are static
/// and outlive a test; for the same reason, and because Run swaps the process-wide Console.Out,
/// tests run one at a time.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Only StartCanvas is active and it has no Text child, so its line ends with the space; no
    /// pieces exist yet.
    /// </summary>
    const string StartScreen = "StartCanvas \nBackground scale (1, 1, 1)\n";
    static PuzzleManager Manager => GameObject.Find("PuzzleManager").GetComponent<PuzzleManager>();

    // runs the example's commands and returns what they logged
    static string Run(params string[] commands)
    {
        // Captures what commands print, including Debug.Log and the exceptions that
        // MonoBehaviour.Call reports; finally restores the console even when a command throws.
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            foreach (string command in commands)
            {
                Program.Run(command);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// A blank bitmap of the given size is enough, since the LoadImage stub reads only the size;
    /// the same size and format reuse one temp file.
    /// </summary>
    static string Picture(int width, int height, ImageFormat format)
    {
        string path = Path.Combine(Path.GetTempPath(), "puzzle" + width + "x" + height + "." + format);
        using (var picture = new Bitmap(width, height))
        {
            picture.Save(path, format);
        }
        return path;
    }

    // clicks ChoosePicture and answers the Open dialog with the path and the button
    static string Choose(string path, string button = "Open")
    {
        // A Windows Forms timer ticks only from a message loop, so it fires from the modal
        // dialog's loop while the click runs, and only once, since it stops itself.
        var timer = new Timer { Interval = 300 };
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            List<Control> controls = Controls(Application.OpenForms[0]).ToList();
            controls.OfType<ComboBox>().First(box => box.Focused).Text = path;
            controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        };
        timer.Start();
        string log = Run("click ChoosePicture");
        // Stopped again in case the click returned before the tick, so it cannot fire into a later
        // dialog.
        timer.Stop();
        return log;
    }

    static IEnumerable<Control> Controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => Controls(c).Prepend(c));

    static string ChoosePicture(int rows, int columns)
    {
        Run("type InputFieldW " + rows, "type InputFieldH " + columns);
        return Choose(Picture(40, 20, ImageFormat.Png));
    }

    static void StartGame(int rows, int columns)
    {
        ChoosePicture(rows, columns);
        Run("click StartGame");
    }

    [Fact]
    public void LaunchShowsTheStartScreenWithEmptyTexts()
    {
        Program.LoadScene();
        Assert.Equal(StartScreen, Program.Screen());
        Assert.Equal(string.Empty, Manager.timeText.text);
        Assert.Equal(string.Empty, Manager.endText.text);
    }

    [Fact]
    public void ChoosePictureCutsItIntoPiecesAndAgainReplacesThem()
    {
        Program.LoadScene();
        // A 40 by 20 picture: the logged ratio is 2 and the background's z scale is 20/40 = 0.5.
        Assert.Contains("图片长宽比是：2", ChoosePicture(2, 3));
        string screen = Program.Screen();
        Assert.Contains("Background scale (1, 1, 0.5)\n", screen);
        // With 2 and 3 the pieces are 3 across and 2 down, each a third wide and half high; Item0
        // shows the part at offset y 0.5 and sits upper left, and Item5 is at the opposite corner.
        Assert.Contains("Item0 at (-3.33, 1.25) shows (0, 0.5) size (0.33, 0.5)\n", screen);
        Assert.Contains("Item5 at (3.33, -1.25) shows (0.67, 0) size (0.33, 0.5)\n", screen);
        Assert.Equal(6, Manager.transform.childCount);

        Run("type InputFieldW 1", "type InputFieldH 2");
        // A 20 by 40 picture with 1 and 2 halves the x scale instead, and two pieces replace the
        // six old ones.
        Choose(Picture(20, 40, ImageFormat.Jpeg));
        Assert.Contains("Background scale (0.5, 1, 1)\n", Program.Screen());
        Assert.Equal(new[] { "Item0", "Item1" }, GameObject.FindGameObjectsWithTag("plane").Select(p => p.name));
        Assert.Equal(2, Manager.transform.childCount);
    }

    [Fact]
    public void ChoosePictureLogsACancelledDialogAnEmptyFieldAndABadCount()
    {
        Program.LoadScene();
        ChoosePicture(1, 2);
        Assert.Contains("请选择图片", Choose("", "Cancel"));
        Assert.Equal(40, GameObject.Find("Background").GetComponent<Renderer>().material.mainTexture.width);
        Run("type InputFieldH");
        Assert.Contains("请输入碎片数量", Choose("", "Cancel"));
        Run("type InputFieldH 99");
        Assert.Contains("H输入错误", Choose("", "Cancel"));
        // After the rejected count no pieces are left, not even the earlier picture's, and
        // StartGame logs the same message as before any picture.
        Assert.Equal(0, Manager.transform.childCount);
        Assert.Contains("请先选择图片", Run("click StartGame"));
        Run("type InputFieldW x", "type InputFieldH 2");
        Assert.Contains("W输入错误", Choose("", "Cancel"));
    }

    [Fact]
    public void StartGameScattersDraggablePiecesOnlyAfterAPicture()
    {
        Program.LoadScene();
        Assert.Contains("请先选择图片", Run("click StartGame"));
        Assert.Equal(StartScreen, Program.Screen());
        StartGame(2, 2);
        Assert.StartsWith("TimeCanvas", Program.Screen());
        GameObject[] pieces = GameObject.FindGameObjectsWithTag("plane");
        Assert.Equal(4, pieces.Length);
        // Each piece is draggable and at least 5 units from the centre on x.
        Assert.All(pieces, p => Assert.True(Math.Abs(p.transform.position.x) >= 5 && p.GetComponent<PiecesDrag>()));
    }

    [Fact]
    public void TimerShowsTheWholeSecondsPlayed()
    {
        Program.LoadScene();
        StartGame(1, 2);
        // Two 0.6 s frames make 1.2 s, shown as 1, so only whole seconds count; one more second
        // makes 2.2, shown as 2.
        Time.Step(0.6f);
        Time.Step(0.6f);
        Assert.Equal("1", Manager.timeText.text);
        Time.Step(1);
        Assert.Equal("2", Manager.timeText.text);
    }

    [Fact]
    public void DraggingEveryPieceHomeEndsTheGame()
    {
        Program.LoadScene();
        StartGame(1, 2);
        // Item0's home is (-2.5, 0); a drop 0.5 away on both axes still snaps it there and removes
        // its PiecesDrag.
        Run("drag Item0 -2 0.5");
        Assert.Contains("Item0 at (-2.5, 0) shows (0, 0) size (0.5, 1) home\n", Program.Screen());
        Assert.False(GameObject.Find("EndCanvas"));
        Time.Step(1);
        Run("drag Item1 2 -0.5");
        Assert.StartsWith("EndCanvas 游戏结束，用时：1秒\nBackground", Program.Screen());
    }

    [Fact]
    public void PieceDroppedAwayFromHomeSaysWhichSideIsOffAndStaysDraggable()
    {
        Program.LoadScene();
        StartGame(1, 2);
        // Drops 1.5 away from home on one axis log that axis and side; the piece stays where it
        // was dropped and can be dragged again.
        Assert.Contains("x小", Run("drag Item0 -4 0"));
        Assert.Contains("x大", Run("drag Item0 -1 0"));
        Assert.Contains("y小", Run("drag Item0 -2.5 -1.5"));
        Assert.Contains("y大", Run("drag Item0 -2.5 1.5"));
        Assert.Contains("Item0 at (-2.5, 1.5) shows (0, 0) size (0.5, 1)\n", Program.Screen());
        Run("drag Item0 -2.5 0.5");
        Assert.Contains("Item0 at (-2.5, 0) shows (0, 0) size (0.5, 1) home\n", Program.Screen());
        Assert.False(GameObject.Find("EndCanvas"));
    }

    [Fact]
    public void EscapePausesTheTimerAndCountinueRunsItAgain()
    {
        Program.LoadScene();
        StartGame(1, 2);
        Time.Step(1);
        // The two seconds stepped while paused are not counted, and SetCanvas shows until
        // Countinue hides it.
        Run("key Escape");
        Time.Step(2);
        Assert.StartsWith("TimeCanvas 1\nSetCanvas \nBackground", Program.Screen());
        Run("click Countinue");
        Time.Step(1);
        Assert.StartsWith("TimeCanvas 2\nBackground", Program.Screen());
    }

    [Fact]
    public void RestartedGameRunsItsTimerToItsEnd()
    {
        Program.LoadScene();
        StartGame(1, 2);
        // ReStart returns to the start screen, and the new game's timer starts from zero, so the
        // end text reports 2 seconds.
        Run("drag Item0 -2.5 0", "drag Item1 2.5 0", "key Escape", "click ReStart");
        Assert.Equal(StartScreen, Program.Screen());
        StartGame(1, 2);
        Time.Step(2);
        Run("drag Item0 -2.5 0", "drag Item1 2.5 0");
        Assert.StartsWith("EndCanvas 游戏结束，用时：2秒\nBackground", Program.Screen());
    }

    [Fact]
    public void QuitGameEndsTheProgram()
    {
        Program.LoadScene();
        bool quit = false;
        // Subscribes here because Main's handler exists only when Main runs.
        UnityEngine.Application.quitting += () => quit = true;
        Run("click QuitGame");
        Assert.True(quit);
    }
}
