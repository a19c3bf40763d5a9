/*
 * Lets the player drag a puzzle piece with the mouse and snap it into place. On start the piece
 * records its local position as finishPos. While the left button is held, the piece follows the
 * cursor. On release, Check tests the position against finishPos using the shared PuzzleManager
 * range; on a hit it fixes the piece, removes this component and reports to FinishGame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PiecesDrag : MonoBehaviour
{
    private Transform mTransform;
    [HideInInspector]
    public Vector3 finishPos;
    // Use this for initialization
    void Start()
    {
        mTransform = transform;
        finishPos = mTransform.localPosition;

        StartCoroutine(OnMouseDown());

    }

    /// <summary>
    /// Unity runs OnMouseDown as a coroutine when the piece's collider is clicked. Dragging only
    /// happens while the shared gameStart flag is set.
    /// </summary>
    IEnumerator OnMouseDown()
    {
        if (PuzzleManager.Instance.gameStart)
        {
            Vector3 screenSpace = Camera.main.WorldToScreenPoint(mTransform.position);
            // The offset keeps the grabbed point under the cursor, so the piece does not jump to
            // centre itself on the mouse.
            Vector3 offset = mTransform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenSpace.z));

            while (Input.GetMouseButton(0))
            {
                Vector3 curScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenSpace.z);
                Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenSpace) + offset;
                Vector3 changePosition = new Vector3(curPosition.x, curPosition.y, -0.08f);
                mTransform.position = changePosition;
                // Follows the cursor once per physics step until the button is released.
                yield return new WaitForFixedUpdate();
            }

            Check();
        }
    }

    void Check()
    {
        // This is a strict box test. With finishPos.x 2 and range.x 0.625, x must lie between
        // 1.375 and 2.625, and y is checked the same way. Any miss only writes a log line and
        // leaves the piece draggable.
        if (mTransform.position.x > finishPos.x - PuzzleManager.Instance.range.x)
        {
            if (mTransform.position.x < finishPos.x + PuzzleManager.Instance.range.x)
            {
                if (mTransform.position.y > finishPos.y - PuzzleManager.Instance.range.y)
                {
                    if (mTransform.position.y < finishPos.y + PuzzleManager.Instance.range.y)
                    {
                        PuzzleManager.Instance.gameStart = false;
                        mTransform.position = finishPos;
                        Destroy(GetComponent("PiecesDrag"));
                        PuzzleManager.Instance.FinishGame();
                    }
                    else
                    {
                        Debug.Log("y大  " + finishPos.y + "  " + PuzzleManager.Instance.range.y);
                    }
                }
                else
                {
                    Debug.Log("y小  " + finishPos.y + "  " + PuzzleManager.Instance.range.y);
                }

            }
            else
            {
                Debug.Log("x大  " + finishPos.x + "  " + PuzzleManager.Instance.range.x);
            }
        }
        else
        {
            Debug.Log("x小  " + finishPos.x + "  " + PuzzleManager.Instance.range.x);
        }


    }

}
