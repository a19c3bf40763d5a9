/*
 * Builds and runs a picture jigsaw. ChoosePicture clears old pieces and reads row and column
 * counts from two input fields. It lets the user pick an image file as the background texture,
 * then lays out a grid of pieces, each showing one cell of that texture through its texture offset
 * and scale. StartGame scatters the pieces to both sides, shows the timer and adds PiecesDrag to
 * each plane-tagged object. Each placed piece calls FinishGame, which shows the end screen once
 * the count reaches the total. Update copies this scene object's settings into the shared Instance
 * that PiecesDrag reads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Windows.Forms;
using System.IO;
using System;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;

public class PuzzleManager : MonoBehaviour
{
    public GameObject _plane;
    public GameObject _planeParent;
    public GameObject _background;

    public GameObject StartCanvas;
    public GameObject TimeCanvas;
    public GameObject EndCanvas;
    public GameObject SetCanvas;

    public PiecesDrag piecesDrag;
    public Text timeText;
    public Text endText;

    [HideInInspector]
    public bool gameStart;
    float timer = 0;
    bool chooseFirst = false; //默认是没有选择过图片的  

    private Transform puzzlePanelTransform;

    [HideInInspector]
    public Vector2 range;
    private int MaxNum;
    int finishCount = 0;

    int puzzleNumW; //碎片集合的行数 
    int puzzleNumH; //碎片集合的列数 
    int totalNum = 0;//碎片的总数量  
    float factor; //正确范围的判断系数（小于此系数就会直接收起）  
    Vector2 interval; //每个碎片的宽高  
    Vector2 originPoint; //集合碎片的左上角原点坐标  
    Vector2 randomPos; //碎片集合的位置随机数范围  
    GameObject[] puzzleArray;//碎片数组  
    float backgroundLengthW, backgroundLengthH;//背景的长宽 
    Vector2 basicSize;//比例尺数值

    private static PuzzleManager _instance = null;

    private static readonly object SynObject = new object();
    private PuzzleManager() { }

    /// <summary>
    /// Creates the shared instance on first access. The lock keeps two threads from creating two
    /// instances.
    /// </summary>
    public static PuzzleManager Instance
    {
        get
        {
            lock (SynObject)
            {
                return _instance ?? (_instance = new PuzzleManager());
            }
        }
    }
    // Use this for initialization
    void Start()
    {
        // Resets all game state. ReStart reloads the scene, so this also runs on every restart.
        // MaxNum 99 caps the grid counts at 98, and randomPos sets the scatter area for StartGame.
        totalNum = 0;
        timer = 0;
        finishCount = 0;
        PuzzleManager.Instance.finishCount = 0;
        Time.timeScale = 1;
        range = new Vector2(0, 0);
        chooseFirst = false;
        gameStart = false;
        MaxNum = 99;
        backgroundLengthW = backgroundLengthH = 0;
        factor = 0.25f;
        randomPos.x = 9;
        randomPos.y = 6;
        basicSize.x = basicSize.y = 1;

        timeText.text = string.Empty;
        endText.text = string.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame, copies this scene object's state and UI references into Instance, so code
        // that goes through Instance sees the current range, flag and canvases.
        PuzzleManager.Instance.range = range;
        PuzzleManager.Instance.gameStart = gameStart;

        PuzzleManager.Instance.totalNum = totalNum;

        PuzzleManager.Instance.StartCanvas = StartCanvas;
        PuzzleManager.Instance.TimeCanvas = TimeCanvas;
        PuzzleManager.Instance.EndCanvas = EndCanvas;
        PuzzleManager.Instance.timeText = timeText;
        PuzzleManager.Instance.endText = endText;


        //退出并中断游戏
        if (Input.GetKey(KeyCode.Escape))
        {
            // Time.timeScale 0 pauses the game, and Countinue sets it back to 1.
            SetCanvas.SetActive(true);
            Time.timeScale = 0;
        }
        if (PuzzleManager.Instance.gameStart)
        {
            // The timer uses scaled deltaTime, so it stops while paused. The display truncates to
            // whole seconds, so 12.9 shows as 12.
            timer += Time.deltaTime;
            timeText.text = ((int)timer).ToString();
        }
    }

    public void ChoosePicture()
    {
        //销毁上一次的碎片  
        DestroyPuzzle();

        //创建碎片  
        CreatePuzzle();

        // StartGame only runs once this is true, that is, after a grid with at least one piece was
        // built.
        chooseFirst = totalNum > 0;
    }

    /// <summary>
    /// Removes every child of the object named PuzzleManager. It walks backwards so the indices of
    /// children not yet visited stay valid as DestroyImmediate removes each one at once.
    /// </summary>
    void DestroyPuzzle()
    {
        //获取父物体的Transform  
        puzzlePanelTransform = GameObject.Find("PuzzleManager").GetComponent<Transform>();

        //销毁之前产生的碎片（倒序）  
        for (int i = puzzlePanelTransform.childCount - 1; i >= 0; i--)
        {
            if (puzzlePanelTransform.childCount > 0)
            {
                DestroyImmediate(puzzlePanelTransform.GetChild(i).gameObject);
            }
        }
    }

    //创建拼图面版  
    public void CreatePuzzle()
    {
        //先获取碎片行列数  
        AcquireInput();
        // A blank, invalid or zero count leaves totalNum at 0, so no picture is asked for and no
        // pieces are made.
        if (totalNum == 0)
        {
            return;
        }

        ChangeTex();

        // The background's x and z scale serve as the picture's width and height. ChangeTex sets
        // these to match the image's aspect ratio.
        backgroundLengthW = _background.transform.localScale.x;//改用向前，向右的长宽；
        backgroundLengthH = _background.transform.localScale.z;

        //求取碎片集合的长宽     
        interval.x = backgroundLengthW / puzzleNumH;
        // puzzleNumH splits the width and puzzleNumW the height. For example, a 1 by 0.75
        // background with W 3 and H 4 gives cells 0.25 by 0.25.
        interval.y = backgroundLengthH / puzzleNumW;

        //左上角原点坐标  
        originPoint.x = -((puzzleNumH - 1) * interval.x) / 2;
        // The origin is the centre of the top-left cell, chosen so the grid is centred on zero.
        // Here it is (-0.375, 0.25).
        originPoint.y = (puzzleNumW - 1) * interval.y / 2;

        //判断范围calculate  
        range.x = interval.x * factor * 10;
        // The snap tolerance is a quarter of a cell, scaled by 10 like the piece positions: 0.25 ×
        // 0.25 × 10 = 0.625.
        range.y = interval.y * factor * 10;
        //生成碎片集合  
        int k = 0;

        puzzleArray = new GameObject[puzzleNumW * puzzleNumH];
        for (int m = 0; m < puzzleNumW; m++)
        {
            for (int i = 0; i < puzzleNumH; i++)
            {
                // Cells are placed row by row. Column i sets x and row m sets y, going downward,
                // all scaled by 10. The first piece lands at (-3.75, 2.5).
                GameObject fragment = Instantiate(_plane, new Vector3((originPoint.x + interval.x * i) * 10, (originPoint.y - interval.y * m) * 10, -0.09f), Quaternion.Euler(new Vector3(90, 180, 0)), _planeParent.transform);

                fragment.transform.localScale = new Vector3(interval.x, 1, interval.y);

                fragment.GetComponent<Renderer>().material.mainTexture = _background.GetComponent<Renderer>().material.mainTexture;


                //命名碎片  
                fragment.name = "Item" + k;

                //设置碎片贴图UV（可以重复绘制）  
                //将原点坐标转换到比例尺左下角  
                Vector2 piecePoint = new Vector2(originPoint.x + interval.x * i, originPoint.y - interval.y * m);

                //转换到uv坐标系统
                float x;
                float y;
                // These branches turn the cell's left and bottom edges into texture coordinates.
                // For the top-left cell, x = 0.5 - |(-0.375 - 0.125) / 1| = 0 and y = 0.5 + (0.25
                // - 0.125) / 0.75 ≈ 0.667.
                if (piecePoint.x <= 0 + Mathf.Epsilon)
                {
                    x = 0.5f - Mathf.Abs((piecePoint.x - interval.x / 2f) / backgroundLengthW);
                }
                else
                {
                    x = 0.5f + (piecePoint.x - interval.x / 2f) / backgroundLengthW;
                }
                if (piecePoint.y <= 0 + Mathf.Epsilon)
                {
                    y = 0.5f - Mathf.Abs((piecePoint.y - interval.y / 2f) / backgroundLengthH);
                }
                else
                {
                    y = 0.5f + (piecePoint.y - interval.y / 2f) / backgroundLengthH;
                }
                //不需要转换到02的原因是因为需要取切分比例数
                float uvScalarX = Mathf.Abs(interval.x / backgroundLengthW);
                // The scale is the fraction of the picture one cell covers. Here it is (0.25,
                // 0.333), so the first piece shows u 0 to 0.25 and v 0.667 to 1.
                float uvScalarY = Mathf.Abs(interval.y / backgroundLengthH);

                fragment.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(x, y);
                fragment.GetComponent<Renderer>().material.mainTextureScale = new Vector2(uvScalarX, uvScalarY);
                puzzleArray[k] = fragment;

                k++;
            }
        }
    }

    /// <summary>
    /// Uses a Windows Forms file dialog to load a chosen image as the background texture. If the
    /// dialog is cancelled, the old texture and scale stay in use and CreatePuzzle goes on with
    /// them.
    /// </summary>
    void ChangeTex()
    {
        Texture2D texture2D;
        OpenFileDialog fileDialog = new OpenFileDialog();
        // Each filter is a description and pattern pair separated by a bar, giving a JPG entry and
        // a PNG entry.
        fileDialog.Filter = "JPG|*.jpg|PNG图片|*.png";
        if (fileDialog.ShowDialog() == DialogResult.OK)
        {
            string filepath = fileDialog.FileName;
            // LoadImage resizes this 1 by 1 placeholder to the decoded image's size.
            texture2D = new Texture2D(1, 1);
            byte[] texByte = System.IO.File.ReadAllBytes(filepath);
            ImageConversion.LoadImage(texture2D, texByte);
            _background.GetComponent<Renderer>().material.mainTexture = texture2D;

            bool isWide = texture2D.width > texture2D.height;
            float width = texture2D.width, height = texture2D.height;
            float ratio = width / height;
            Debug.Log("图片长宽比是：" + ratio);

            // The longer side is held at the basic size of 1. A 1600 by 1200 image gives scale (1,
            // 1, 0.75), and 800 by 1200 gives (0.667, 1, 1). A square image takes the else branch
            // and gives (1, 1, 1).
            if (isWide)
            {
                _background.transform.localScale = new Vector3(basicSize.x, 1, basicSize.x / ratio);
            }
            else
            {
                _background.transform.localScale = new Vector3(basicSize.y * ratio, 1, basicSize.y);

            }
        }
        else
        {
            Debug.Log("请选择图片");
        }

    }

    //获取到输入的数据。若没有输入则使用默认值  
    public void AcquireInput()
    {
        string inputTextW;//获取文本框的内容  
        string inputTextH;//获取文本框的内容  
        // The fields are found by hierarchy path under StartCanvas, so renaming them in the scene
        // stops this input from being read.
        GameObject inputW = GameObject.Find("StartCanvas/InputFieldW");
        GameObject inputH = GameObject.Find("StartCanvas/InputFieldH");
        if (inputW && inputH)
        {
            inputTextW = inputW.GetComponent<InputField>().text;
            inputTextH = inputH.GetComponent<InputField>().text;
            // Returning here keeps the previous counts and totalNum in effect for CreatePuzzle.
            if (inputTextW == string.Empty || inputTextH == string.Empty)
            {
                Debug.Log("请输入碎片数量");
                return;
            }
            // If parsing fails, TryParse sets the count to 0, and the check below then rejects it.
            int.TryParse(inputTextW, out puzzleNumW);
            int.TryParse(inputTextH, out puzzleNumH);

            // Only 1 to 98 is accepted. A rejected side is set to 0, which makes totalNum 0.
            if (puzzleNumW <= 0 || puzzleNumW >= MaxNum)
            {
                Debug.Log("W输入错误");
                puzzleNumW = 0;
            }
            if (puzzleNumH <= 0 || puzzleNumH >= MaxNum)
            {
                Debug.Log("H输入错误");
                puzzleNumH = 0;
            }
            totalNum = puzzleNumW * puzzleNumH;

        }
        else
        {
            Debug.Log("No game object");
        }
    }

    public void StartGame()
    {

        if (chooseFirst)
        {
            //随机位置  
            int i = 0;
            // i only advances when a position is accepted, so this loop retries until every piece
            // is placed.
            while (i < puzzleArray.Length)
            {
                float randomPX = UnityEngine.Random.Range(-randomPos.x, randomPos.x);
                float randomPY = UnityEngine.Random.Range(-randomPos.y + 2, randomPos.y);//+2降低距离使碎片集合大致符合摄像机位置

                // Only x values of at least 5 on either side are kept, so pieces land in two
                // bands, -9 to -5 and 5 to 9, and leave the middle clear. The y range runs from -4
                // to 6.
                if (randomPX <= -5.0f || randomPX >= 5.0f)
                {
                    puzzleArray[i++].transform.localPosition = new Vector3(randomPX, randomPY, 0);
                }
            }

            StartCanvas.SetActive(false);
            TimeCanvas.SetActive(true);

            //开始游戏  
            gameStart = true;

            // Adds the drag component to each plane-tagged object that does not have one yet.
            GameObject[] planes = GameObject.FindGameObjectsWithTag("plane");
            foreach (GameObject plane in planes)
            {
                if (plane.GetComponent("PiecesDrag") == null)
                {
                    plane.AddComponent<PiecesDrag>();
                }
            }
        }
        else
        {
            Debug.Log("请先选择图片");
        }
    }

    public void QuitGame(string info)
    {
        Application.Quit();
    }

    public void FinishGame()
    {
        // PiecesDrag calls this once for each piece it snaps into place.
        finishCount++;

        Debug.Log("已有" + finishCount + " 应有" + PuzzleManager.Instance.totalNum);

        // The end screen only appears when the count equals totalNum exactly, for example on the
        // 12th piece of a 3 by 4 grid. It reuses the timer's whole-second text as the elapsed
        // time.
        if (finishCount == PuzzleManager.Instance.totalNum)
        {
            PuzzleManager.Instance.EndCanvas.SetActive(true);
            PuzzleManager.Instance.endText.text = "游戏结束，用时：" + PuzzleManager.Instance.timeText.text + "秒";
            PuzzleManager.Instance.TimeCanvas.SetActive(false);
        }
    }
    //按《游戏设置》中的继续游戏
    public void Countinue()
    {
        // Setting timeScale back to 1 resumes the timer and physics-step waits that the pause
        // stopped.
        SetCanvas.SetActive(false);
        Time.timeScale = 1;
    }
    //按《游戏设置》中的重新开始游戏
    public void ReStart()
    {
        // Reloads the first scene in the build, so Start resets all state.
        SceneManager.LoadScene(0);
    }
}
