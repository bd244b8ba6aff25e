/*
 * Places a pointer object beside a target RectTransform and keeps it swinging back and forth until
 * the object is destroyed. Init is called once the pointer has been instantiated. It first
 * positions the pointer by pos, then rotates it by dir, then starts MovePointer. MovePointer takes
 * the anchored position at that moment as the centre of its swing, so placement has to be finished
 * before the coroutine starts. Remove destroys the object, which also ends the endless coroutine.
 */
using UnityEngine;

public class PointerController : MonoBehaviour
{
    private const string COLOR_SELECTION_STEP_TAG = "FTMS_COLORS";
    private RectTransform pointerRect;
    /// <summary>
    /// World-space gap used for LEFT, UP and the first DOWN step; Init always sets it from
    /// iPhoneOffset, so it is 200 by default.
    /// </summary>
    private int distanceOffset;
    public int iPhonePlusOffset = 300;
    public int iPhoneOffset = 200;
    public int iPhoneXOffset = 300;

    public void Init(RectTransform target, Direction dir, Direction pos, string targetTag)
    {
        pointerRect = gameObject.GetComponent<RectTransform>();
        distanceOffset = iPhoneOffset;

        switch (pos)
        {
            case Direction.LEFT:
                pointerRect.position = new Vector2(target.position.x - distanceOffset, target.position.y);
                break;
            // RIGHT ends up on the target's position, then shifts the anchored x by the target's
            // width plus half the pointer's height; a width of 200 and a pointer height of 40 give
            // +220.
            case Direction.RIGHT:
                pointerRect.position = new Vector2(target.position.x + distanceOffset, target.position.y);
                pointerRect.position = new Vector2(target.position.x, target.position.y);
                pointerRect.anchoredPosition = new Vector2(pointerRect.anchoredPosition.x + target.rect.width + pointerRect.rect.height / 2,
                    pointerRect.anchoredPosition.y);
                break;
            case Direction.UP:
                pointerRect.position = new Vector2(target.position.x, target.position.y + distanceOffset);
                break;
            case Direction.DOWN:
                pointerRect.position = new Vector2(target.position.x, target.position.y - distanceOffset);
                // The helper re-centres the pointer on the target, so the distanceOffset shift
                // just above does not carry through for DOWN.
                SetupAndroidDownDirection(target, targetTag);
                break;
        }

        // RIGHT has no case, so the rotation already on the object stays as is; LEFT, UP and DOWN
        // rotate by 180, 90 and -90 degrees about z.
        switch (dir)
        {
            case Direction.LEFT:
                pointerRect.eulerAngles = new Vector3(0, 0, 180);
                break;
            case Direction.UP:
                pointerRect.eulerAngles = new Vector3(0, 0, 90);
                break;
            case Direction.DOWN:
                pointerRect.eulerAngles = new Vector3(0, 0, -90);
                break;
        }

        // Only LEFT and RIGHT give a horizontal swing; UP, DOWN and NONE swing vertically.
        StartCoroutine(MovePointer(dir == Direction.LEFT || dir == Direction.RIGHT));
    }

    /// <summary>
    /// For the FTMS_COLORS tag the pointer drops by half the target's height only; otherwise it
    /// also drops by half its own height. A target 100 tall and a pointer 40 tall move it 50 or 70
    /// units down.
    /// </summary>
    private void SetupAndroidDownDirection(RectTransform target, string targetTag)
    {
        pointerRect.position = new Vector2(target.position.x, target.position.y);
        if (targetTag == COLOR_SELECTION_STEP_TAG)
        {
            pointerRect.anchoredPosition = new Vector2(pointerRect.anchoredPosition.x,
                pointerRect.anchoredPosition.y - target.rect.height / 2);
        }
        else
        {
            pointerRect.anchoredPosition = new Vector2(pointerRect.anchoredPosition.x,
                pointerRect.anchoredPosition.y - target.rect.height / 2 - pointerRect.rect.height / 2);
        }
    }
    
    public void Remove()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Swings 30 units either side of the start position at 3 units per frame, with no
    /// Time.deltaTime scaling. The first leg, out to max, takes 10 frames, and each later leg
    /// between the two ends takes 20.
    /// </summary>
    private System.Collections.IEnumerator MovePointer(bool isHorizontal)
    {
        var offset = 30;
        var speed = 3f;
        var towardMax = true;

        Vector2 minShift;
        Vector2 maxShift;
        
        if (!isHorizontal)
        {
            // Top down animation
            minShift = new Vector2(pointerRect.anchoredPosition.x, pointerRect.anchoredPosition.y - offset);
            maxShift = new Vector2(pointerRect.anchoredPosition.x, pointerRect.anchoredPosition.y + offset);
        }
        else
        {
            // Left right animation
            minShift = new Vector2(pointerRect.anchoredPosition.x - offset, pointerRect.anchoredPosition.y);
            maxShift = new Vector2(pointerRect.anchoredPosition.x + offset, pointerRect.anchoredPosition.y);
        }

        while (true)
        {
            // Exact zero comparison works because MoveTowards lands exactly on its goal once
            // within one step.
            if (towardMax && (pointerRect.anchoredPosition - maxShift).magnitude == 0.0f)
            {
                towardMax = false;
            }

            if (!towardMax && (pointerRect.anchoredPosition - minShift).magnitude == 0.0f)
            {
                towardMax = true;
            }

            if (towardMax)
            {
                pointerRect.anchoredPosition = Vector2.MoveTowards(pointerRect.anchoredPosition, maxShift, speed);
            }
            else
            {
                pointerRect.anchoredPosition = Vector2.MoveTowards(pointerRect.anchoredPosition, minShift, speed);
            }
            yield return null;
        }
    }
}
