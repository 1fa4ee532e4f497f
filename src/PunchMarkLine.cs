/*
 * Shows a tally as a row of mark objects under this UI element, where a small mark counts 1 and a
 * large mark counts 5. Raising the target queues the difference, and a coroutine spawns it one
 * small mark at a time; each time five small marks are present, they are folded into one large
 * mark with a flash-and-gather animation. Lowering the target tears the row down and rebuilds it
 * at once. targetValue tracks the value the row is heading to, while runtimeMarks holds what is
 * shown, and the removal methods lower both together. ForceLayout reorders the children to match
 * runtimeMarks after each change, so the layout places marks in list order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PunchMarkLine : MonoBehaviour
{
    /// <summary>
    /// Prefab instantiated for every runtime mark; when it is unset, GetFallbackPrefab supplies the
    /// first non-null entry of punchMarks instead.
    /// </summary>
    [SerializeField]
    private GameObject markPrefab;

    [Header("パンチマーク")]
    [SerializeField]
    private List<GameObject> punchMarks = new List<GameObject>();

    /// <summary>
    /// Multiplier applied to the prefab's own x and y scale for value-1 marks, while z keeps the
    /// prefab's value; largeMarkScale does the same for value-5 marks.
    /// </summary>
    [SerializeField]
    private float smallMarkScale = 0.6f;

    [SerializeField]
    private float largeMarkScale = 1f;

    /// <summary>
    /// Seconds ProcessAddQueue waits after each small mark it adds, so adding 3 takes at least
    /// about 3 × 0.016 s plus any merges.
    /// </summary>
    [SerializeField]
    private float smallMarkSpawnInterval = 0.016f;

    /// <summary>
    /// Length of the slide of four small marks onto the first; at zero or less the slide loop is
    /// skipped and the marks are finalized without moving.
    /// </summary>
    [SerializeField]
    private float mergeDuration = 0.1f;

    /// <summary>
    /// Length of the slide of remainder marks out of a broken large mark; at zero or less they are
    /// not moved from their layout slots.
    /// </summary>
    [SerializeField]
    private float splitMoveDuration = 0.1f;

    /// <summary>
    /// Fade-in of the flash overlay on all five merging marks before they gather; flashFadeDuration
    /// is the fade-out on the merged mark afterwards.
    /// </summary>
    [SerializeField]
    private float flashFadeInDuration = 0.05f;

    [SerializeField]
    private float flashFadeDuration = 0.08f;

    [Header("新パンチマーク設定")]
    [SerializeField]
    private PunchMarkGrowDirection growDirection;

    /// <summary>
    /// Marks currently shown, in display order, each with value 1 or 5. An entry can have a null
    /// gameObject when no prefab exists, and it still counts toward the values.
    /// </summary>
    private readonly List<RuntimeMark> runtimeMarks = new List<RuntimeMark>();
    /// <summary>
    /// Pending increases from SetTargetValue, consumed in order by ProcessAddQueue.
    /// </summary>
    private readonly Queue<int> addQueue = new Queue<int>();

    /// <summary>
    /// Non-null while ProcessAddQueue runs; the coroutine clears it when it finishes, and
    /// Initialize or RebuildImmediate clear it when they stop it.
    /// </summary>
    private Coroutine addQueueCoroutine;
    /// <summary>
    /// Value the row will show once queued adds finish. SetTargetValue compares against this rather
    /// than CurrentValue, so only the unrequested part is queued: with target 7 and 4 on screen
    /// mid-animation, SetTargetValue(9) enqueues 2.
    /// </summary>
    private int targetValue;
    /// <summary>
    /// True from the start of a merge's flash until its fade-out ends.
    /// </summary>
    private bool isMerging;

    private const int SMALL_VALUE = 1;
    private const int LARGE_VALUE = 5;
    private const string FLASH_OBJECT_NAME = "Flash";

    /// <summary>
    /// baseScale is the prefab's localScale at spawn, kept so a later scale change (small to large)
    /// starts from the original size instead of compounding.
    /// </summary>
    private class RuntimeMark
    {
        public GameObject gameObject;
        public Image flashImage;
        public int value;
        public float scale;
        public Vector3 baseScale;

        public RuntimeMark(GameObject gameObject, Image flashImage, int value, float scale, Vector3 baseScale)
        {
            this.gameObject = gameObject;
            this.flashImage = flashImage;
            this.value = value;
            this.scale = scale;
            this.baseScale = baseScale;
        }
    }

    public int CurrentCount => runtimeMarks.Count;

    /// <summary>
    /// Two large and three small marks give 13.
    /// </summary>
    public int CurrentValue
    {
        get
        {
            int total = 0;
            foreach (RuntimeMark mark in runtimeMarks)
            {
                total += mark.value;
            }

            return total;
        }
    }

    public int SmallCount => CountMarks(SMALL_VALUE);

    public int LargeCount => CountMarks(LARGE_VALUE);

    /// <summary>
    /// The slide in ConsumeFromLargeAndCreateRemainder does not count here.
    /// </summary>
    public bool IsAnimating => addQueueCoroutine != null || addQueue.Count > 0 || isMerging;

    public void SetGrowDirection(PunchMarkGrowDirection direction)
    {
        growDirection = direction;

        // Only a HorizontalLayoutGroup on this same object is flipped; without one, the direction
        // is just stored.
        HorizontalLayoutGroup layoutGroup = GetComponent<HorizontalLayoutGroup>();
        if (layoutGroup != null)
        {
            bool reverseArrangement = growDirection == PunchMarkGrowDirection.RightToLeft;
            if (layoutGroup.reverseArrangement != reverseArrangement)
            {
                layoutGroup.reverseArrangement = reverseArrangement;
            }
        }
    }

    /// <summary>
    /// SetActive(false) before Destroy hides each mark right away, because Unity's Destroy only
    /// takes effect at the end of the frame.
    /// </summary>
    public void Initialize()
    {
        targetValue = 0;
        addQueue.Clear();
        if (addQueueCoroutine != null)
        {
            StopCoroutine(addQueueCoroutine);
            addQueueCoroutine = null;
        }
        isMerging = false;

        foreach (RuntimeMark mark in runtimeMarks)
        {
            if (mark.gameObject != null)
            {
                mark.gameObject.SetActive(false);
                Destroy(mark.gameObject);
            }
        }
        runtimeMarks.Clear();

        foreach (GameObject mark in punchMarks)
        {
            if (mark != null)
            {
                mark.SetActive(false);
            }
        }

        ForceLayout();
    }

    private void Awake()
    {
        Initialize();
    }

    public void SetTargetValue(int value)
    {
        // Negative requests are treated as 0.
        value = Mathf.Max(0, value);

        // A decrease is not animated: the row is rebuilt from scratch and the target is set to the
        // new value.
        if (value < targetValue)
        {
            BattleDebugLogController.LogValueFlow(
                $"{gameObject.name}.SetTargetValue REBUILD requested={value}, targetBefore={targetValue}, currentValue={CurrentValue}");
            RebuildImmediate(value);
            return;
        }

        int addValue = value - targetValue;
        targetValue = value;

        // An unchanged value queues nothing.
        if (addValue <= 0)
        {
            return;
        }

        BattleDebugLogController.LogValueFlow(
            $"{gameObject.name}.SetTargetValue ADD requested={value}, addValue={addValue}, targetAfter={targetValue}, currentValue={CurrentValue}");
        addQueue.Enqueue(addValue);
        // Only one ProcessAddQueue runs at a time; a running one picks up this entry from the
        // queue.
        if (addQueueCoroutine == null)
        {
            addQueueCoroutine = StartCoroutine(ProcessAddQueue());
        }
    }

    /// <summary>
    /// count is in large marks: 3 becomes value 15, which is three large marks and no small ones.
    /// </summary>
    public void SetDisplayCount(int count)
    {
        RebuildImmediate(Mathf.Max(0, count * LARGE_VALUE));
    }

    /// <summary>
    /// Lets a caller yield until queued adds and merges have finished.
    /// </summary>
    public IEnumerator WaitForAnimations()
    {
        while (IsAnimating)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Removes up to count small marks from the front of the row and appends their position, scale
    /// and value to results; returns how many were removed, which can be fewer than count.
    /// </summary>
    public int RemoveSmallMarks(int count, List<PunchMarkRemoveResult> results)
    {
        int removed = RemoveMarks(SMALL_VALUE, count, results);
        // After a removal the target drops by what was removed, so adds still queued keep their
        // share and a later SetTargetValue adds only the difference.
        targetValue -= removed * SMALL_VALUE;
        return removed;
    }

    public int RemoveLargeMarks(int count, List<PunchMarkRemoveResult> results)
    {
        int removed = RemoveMarks(LARGE_VALUE, count, results);
        targetValue -= removed * LARGE_VALUE;
        return removed;
    }

    /// <summary>
    /// Breaks the last large mark, consuming consumeValue (only 1 to 4 are accepted) and leaving 5
    /// − consumeValue small marks in its place, which slide out from its old position. Consuming 2
    /// leaves 3 small marks; with no large mark, or a value outside that range, nothing happens.
    /// </summary>
    public IEnumerator ConsumeFromLargeAndCreateRemainder(int consumeValue, List<PunchMarkRemoveResult> results)
    {
        int largeIndex = FindLastMarkIndex(LARGE_VALUE);
        if (largeIndex < 0 || consumeValue <= 0 || consumeValue >= LARGE_VALUE)
        {
            yield break;
        }

        // The position is read before RemoveAt destroys the object, since it is the start point of
        // the slide.
        RuntimeMark largeMark = runtimeMarks[largeIndex];
        Vector3 splitPosition = largeMark.gameObject != null
            ? largeMark.gameObject.transform.position
            : transform.position;
        RemoveAt(largeIndex, results);

        int remainderValue = LARGE_VALUE - consumeValue;
        if (remainderValue <= 0)
        {
            targetValue = CurrentValue;
            yield break;
        }

        List<RuntimeMark> remainderMarks = new List<RuntimeMark>();
        for (int i = 0; i < remainderValue; i++)
        {
            RuntimeMark remainder = CreateMark(SMALL_VALUE, smallMarkScale);
            if (remainder.gameObject != null)
            {
                remainder.gameObject.transform.position = splitPosition;
            }

            // Inserting at the removed mark's index keeps the remainders in the broken mark's spot
            // in the row.
            runtimeMarks.Insert(Mathf.Min(largeIndex + i, runtimeMarks.Count), remainder);
            remainderMarks.Add(remainder);
        }

        ForceLayout();
        yield return null;

        // After the layout pass and one frame, each remainder sits in its slot in the row; that
        // position is kept as its slide target, and the mark is put back at the split point.
        Vector3[] targetPositions = new Vector3[remainderMarks.Count];
        for (int i = 0; i < remainderMarks.Count; i++)
        {
            targetPositions[i] = remainderMarks[i].gameObject != null
                ? remainderMarks[i].gameObject.transform.position
                : splitPosition;
            if (remainderMarks[i].gameObject != null)
            {
                remainderMarks[i].gameObject.transform.position = splitPosition;
            }
        }

        float elapsed = 0f;
        while (elapsed < splitMoveDuration)
        {
            elapsed += Time.deltaTime;
            float t = splitMoveDuration <= 0f ? 1f : Mathf.Clamp01(elapsed / splitMoveDuration);
            for (int i = 0; i < remainderMarks.Count; i++)
            {
                if (remainderMarks[i].gameObject != null)
                {
                    remainderMarks[i].gameObject.transform.position = Vector3.Lerp(splitPosition, targetPositions[i], t);
                }
            }

            yield return null;
        }

        // Rebuilding the layout here keeps movement made by the lerp from persisting. The target
        // drops by what was consumed, as after the other removals.
        ForceLayout();
        targetValue -= consumeValue;
    }

    /// <summary>
    /// Makes one hit per mark, all small marks before all large ones regardless of row order; no
    /// mark is removed.
    /// </summary>
    public List<PunchAttackHit> CreateAttackHitsSmallFirst()
    {
        List<PunchAttackHit> hits = new List<PunchAttackHit>();

        for (int i = 0; i < SmallCount; i++)
        {
            hits.Add(new PunchAttackHit(SMALL_VALUE, smallMarkScale));
        }

        for (int i = 0; i < LargeCount; i++)
        {
            hits.Add(new PunchAttackHit(LARGE_VALUE, largeMarkScale));
        }

        return hits;
    }

    /// <summary>
    /// Takes the first small mark in the row, or else the first large one, and lowers the target by
    /// its value; returns false only when the row is empty.
    /// </summary>
    public bool RemoveNextAttackMarkForFire(out PunchMarkRemoveResult result)
    {
        List<PunchMarkRemoveResult> results = new List<PunchMarkRemoveResult>();
        int smallIndex = FindFirstMarkIndex(SMALL_VALUE);
        if (smallIndex >= 0)
        {
            RemoveAt(smallIndex, results);
        }
        else
        {
            int largeIndex = FindFirstMarkIndex(LARGE_VALUE);
            if (largeIndex >= 0)
            {
                RemoveAt(largeIndex, results);
            }
        }

        if (results.Count > 0)
        {
            targetValue -= results[0].value;
            result = results[0];
            return true;
        }

        result = default;
        return false;
    }

    public bool HasMarks()
    {
        return runtimeMarks.Count > 0;
    }

    /// <summary>
    /// Each queued amount becomes that many small marks appended one per interval, with a merge
    /// after any step that leaves five or more small marks. With 3 small marks already shown,
    /// adding 4 merges after the second new mark and then adds two more, ending as one large mark
    /// and two small ones.
    /// </summary>
    private IEnumerator ProcessAddQueue()
    {
        while (addQueue.Count > 0)
        {
            int addValue = addQueue.Dequeue();
            for (int i = 0; i < addValue; i++)
            {
                RuntimeMark smallMark = CreateMark(SMALL_VALUE, smallMarkScale);
                runtimeMarks.Add(smallMark);
                ForceLayout();
                yield return new WaitForSeconds(smallMarkSpawnInterval);

                if (CountMarks(SMALL_VALUE) >= LARGE_VALUE)
                {
                    yield return MergeFirstFiveSmallMarks();
                }
            }
        }

        // Clearing this lets IsAnimating and SetTargetValue see that the run ended.
        addQueueCoroutine = null;
    }

    /// <summary>
    /// Takes the first five small marks in row order. The first stays in place and becomes the
    /// large mark, and the other four are flashed, slid onto it and destroyed.
    /// </summary>
    private IEnumerator MergeFirstFiveSmallMarks()
    {
        List<int> smallIndices = new List<int>();
        for (int i = 0; i < runtimeMarks.Count && smallIndices.Count < LARGE_VALUE; i++)
        {
            if (runtimeMarks[i].value == SMALL_VALUE)
            {
                smallIndices.Add(i);
            }
        }

        if (smallIndices.Count < LARGE_VALUE)
        {
            yield break;
        }

        isMerging = true;

        RuntimeMark target = runtimeMarks[smallIndices[0]];
        Vector3 targetPosition = target.gameObject != null
            ? target.gameObject.transform.position
            : transform.position;
        // Marks are moved under this object's parent with their world position kept, so the layout
        // no longer places them during the slide; without a parent they stay under this object.
        Transform animationParent = transform.parent != null ? transform.parent : transform;

        List<RuntimeMark> participants = new List<RuntimeMark>();
        for (int i = 0; i < smallIndices.Count; i++)
        {
            participants.Add(runtimeMarks[smallIndices[i]]);
        }

        yield return FadeFlash(participants, 0f, 1f, flashFadeInDuration);

        List<RuntimeMark> movers = new List<RuntimeMark>();
        for (int i = 1; i < smallIndices.Count; i++)
        {
            movers.Add(runtimeMarks[smallIndices[i]]);
        }

        if (target.gameObject != null)
        {
            // The target is lifted out as well and pinned to its captured position, so it stays
            // where the movers are heading.
            target.gameObject.transform.SetParent(animationParent, true);
            target.gameObject.transform.position = targetPosition;
        }

        Vector3[] moverStartPositions = new Vector3[movers.Count];
        for (int i = 0; i < movers.Count; i++)
        {
            RuntimeMark mover = movers[i];
            if (mover.gameObject != null)
            {
                moverStartPositions[i] = mover.gameObject.transform.position;
                mover.gameObject.transform.SetParent(animationParent, true);
            }
        }

        float elapsed = 0f;

        while (elapsed < mergeDuration)
        {
            elapsed += Time.deltaTime;
            float t = mergeDuration <= 0f ? 1f : Mathf.Clamp01(elapsed / mergeDuration);

            for (int i = 0; i < movers.Count; i++)
            {
                RuntimeMark mover = movers[i];
                if (mover.gameObject != null)
                {
                    mover.gameObject.transform.position = Vector3.Lerp(moverStartPositions[i], targetPosition, t);
                }
            }

            yield return null;
        }

        // The movers leave runtimeMarks and are destroyed, so the row loses four entries.
        foreach (RuntimeMark mover in movers)
        {
            if (mover.gameObject != null)
            {
                mover.gameObject.SetActive(false);
                Destroy(mover.gameObject);
            }
            runtimeMarks.Remove(mover);
        }

        // Five marks of 1 become one mark of 5, so CurrentValue is unchanged by the merge.
        target.value = LARGE_VALUE;
        target.scale = largeMarkScale;
        if (target.gameObject != null)
        {
            // The mark returns under this object, and ForceLayout then puts it back in its list
            // slot among the siblings.
            target.gameObject.transform.SetParent(transform, true);
            ApplyScale(target.gameObject, target.baseScale, largeMarkScale);
        }
        ForceLayout();

        yield return FadeFlash(target, 1f, 0f, flashFadeDuration);

        isMerging = false;
    }

    /// <summary>
    /// Drops all marks and pending adds, then recreates value as large marks followed by small
    /// ones, with no animation; 13 becomes two large marks and three small ones.
    /// </summary>
    private void RebuildImmediate(int value)
    {
        if (addQueueCoroutine != null)
        {
            StopCoroutine(addQueueCoroutine);
            addQueueCoroutine = null;
        }
        isMerging = false;

        foreach (RuntimeMark mark in runtimeMarks)
        {
            if (mark.gameObject != null)
            {
                mark.gameObject.SetActive(false);
                Destroy(mark.gameObject);
            }
        }
        runtimeMarks.Clear();
        addQueue.Clear();

        targetValue = value;
        int largeCount = value / LARGE_VALUE;
        int smallCount = value % LARGE_VALUE;

        for (int i = 0; i < largeCount; i++)
        {
            runtimeMarks.Add(CreateMark(LARGE_VALUE, largeMarkScale));
        }

        for (int i = 0; i < smallCount; i++)
        {
            runtimeMarks.Add(CreateMark(SMALL_VALUE, smallMarkScale));
        }

        ForceLayout();
    }

    /// <summary>
    /// Instantiates the mark under this object, records the prefab's localScale as baseScale before
    /// scaling, and activates it, since the fallback source may be a hidden object. Without any
    /// prefab, the mark has no object but still counts.
    /// </summary>
    private RuntimeMark CreateMark(int value, float scale)
    {
        GameObject prefab = markPrefab != null ? markPrefab : GetFallbackPrefab();
        if (prefab == null)
        {
            Debug.LogWarning($"[PunchMarkLine] {gameObject.name} の markPrefab が設定されていません");
            return new RuntimeMark(null, null, value, scale, Vector3.one);
        }

        GameObject mark = Instantiate(prefab, transform, false);
        Vector3 baseScale = mark.transform.localScale;
        mark.SetActive(true);
        Image flashImage = SetupFlashImage(mark);
        ApplyScale(mark, baseScale, scale);
        return new RuntimeMark(mark, flashImage, value, scale, baseScale);
    }

    /// <summary>
    /// Looks for a descendant named by FLASH_OBJECT_NAME that carries an Image. It borrows the
    /// mark's sprite if the flash has none, moves it last among its siblings so it draws on top,
    /// and starts it transparent. Returns null when there is no such Image, and fades then skip
    /// that mark.
    /// </summary>
    private Image SetupFlashImage(GameObject mark)
    {
        if (mark == null)
        {
            return null;
        }

        Transform flashTransform = FindChildRecursive(mark.transform, FLASH_OBJECT_NAME);
        if (flashTransform == null)
        {
            return null;
        }

        Image flashImage = flashTransform.GetComponent<Image>();
        if (flashImage == null)
        {
            return null;
        }

        // Use the same mark image shape for the flash overlay.
        Image baseImage = mark.GetComponent<Image>();
        if (baseImage != null && flashImage.sprite == null)
        {
            flashImage.sprite = baseImage.sprite;
        }

        flashTransform.SetAsLastSibling();
        SetFlashAlpha(flashImage, 0f);
        return flashImage;
    }

    /// <summary>
    /// Depth-first: each child is checked before its own children, and the first match in that
    /// order is returned.
    /// </summary>
    private static Transform FindChildRecursive(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }

            Transform nested = FindChildRecursive(child, childName);
            if (nested != null)
            {
                return nested;
            }
        }

        return null;
    }

    private void SetFlashAlpha(List<RuntimeMark> marks, float alpha)
    {
        for (int i = 0; i < marks.Count; i++)
        {
            SetFlashAlpha(marks[i], alpha);
        }
    }

    private void SetFlashAlpha(RuntimeMark mark, float alpha)
    {
        if (mark == null)
        {
            return;
        }

        SetFlashAlpha(mark.flashImage, alpha);
    }

    /// <summary>
    /// The color is forced to white so only alpha varies, clamped to 0–1.
    /// </summary>
    private void SetFlashAlpha(Image flashImage, float alpha)
    {
        if (flashImage == null)
        {
            return;
        }

        Color color = flashImage.color;
        color.r = 1f;
        color.g = 1f;
        color.b = 1f;
        color.a = Mathf.Clamp01(alpha);
        flashImage.color = color;
    }

    /// <summary>
    /// Lerps alpha over duration, then sets the exact end value; a non-positive duration jumps
    /// straight to toAlpha. The start value is not applied before the first frame.
    /// </summary>
    private IEnumerator FadeFlash(RuntimeMark mark, float fromAlpha, float toAlpha, float duration)
    {
        if (mark == null || mark.flashImage == null)
        {
            yield break;
        }

        if (duration <= 0f)
        {
            SetFlashAlpha(mark, toAlpha);
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            SetFlashAlpha(mark, Mathf.Lerp(fromAlpha, toAlpha, t));
            yield return null;
        }

        SetFlashAlpha(mark, toAlpha);
    }

    /// <summary>
    /// Unlike the single-mark version, this sets every mark to fromAlpha before the first frame.
    /// </summary>
    private IEnumerator FadeFlash(List<RuntimeMark> marks, float fromAlpha, float toAlpha, float duration)
    {
        if (marks == null || marks.Count == 0)
        {
            yield break;
        }

        if (duration <= 0f)
        {
            SetFlashAlpha(marks, toAlpha);
            yield break;
        }

        SetFlashAlpha(marks, fromAlpha);

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            SetFlashAlpha(marks, Mathf.Lerp(fromAlpha, toAlpha, t));
            yield return null;
        }

        SetFlashAlpha(marks, toAlpha);
    }

    private GameObject GetFallbackPrefab()
    {
        foreach (GameObject mark in punchMarks)
        {
            if (mark != null)
            {
                return mark;
            }
        }
        return null;
    }

    /// <summary>
    /// Position, scale and value are recorded before the object is destroyed; an index out of range
    /// does nothing.
    /// </summary>
    private void RemoveAt(int index, List<PunchMarkRemoveResult> results)
    {
        if (index < 0 || index >= runtimeMarks.Count)
        {
            return;
        }

        RuntimeMark mark = runtimeMarks[index];
        Vector3 position = mark.gameObject != null ? mark.gameObject.transform.position : transform.position;
        results?.Add(new PunchMarkRemoveResult(position, mark.scale, mark.value));

        runtimeMarks.RemoveAt(index);
        if (mark.gameObject != null)
        {
            mark.gameObject.SetActive(false);
            Destroy(mark.gameObject);
        }
        ForceLayout();
    }

    /// <summary>
    /// Indices are gathered first, results are recorded in row order, and then marks are removed.
    /// </summary>
    private int RemoveMarks(int value, int count, List<PunchMarkRemoveResult> results)
    {
        if (count <= 0)
        {
            return 0;
        }

        List<int> indices = new List<int>();
        for (int i = 0; i < runtimeMarks.Count && indices.Count < count; i++)
        {
            if (runtimeMarks[i].value == value)
            {
                indices.Add(i);
            }
        }

        foreach (int index in indices)
        {
            RuntimeMark mark = runtimeMarks[index];
            Vector3 position = mark.gameObject != null ? mark.gameObject.transform.position : transform.position;
            results?.Add(new PunchMarkRemoveResult(position, mark.scale, mark.value));
        }

        // Removing from the highest index down keeps the lower gathered indices valid.
        for (int i = indices.Count - 1; i >= 0; i--)
        {
            RuntimeMark mark = runtimeMarks[indices[i]];
            runtimeMarks.RemoveAt(indices[i]);
            if (mark.gameObject != null)
            {
                mark.gameObject.SetActive(false);
                Destroy(mark.gameObject);
            }
        }

        ForceLayout();
        return indices.Count;
    }

    private int CountMarks(int value)
    {
        int count = 0;
        foreach (RuntimeMark mark in runtimeMarks)
        {
            if (mark.value == value)
            {
                count++;
            }
        }
        return count;
    }

    private int FindFirstMarkIndex(int value)
    {
        for (int i = 0; i < runtimeMarks.Count; i++)
        {
            if (runtimeMarks[i].value == value)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Searches from the end of the row; -1 when no mark has this value.
    /// </summary>
    private int FindLastMarkIndex(int value)
    {
        for (int i = runtimeMarks.Count - 1; i >= 0; i--)
        {
            if (runtimeMarks[i].value == value)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The layout is rebuilt immediately, so positions can be read in the same frame, as
    /// ConsumeFromLargeAndCreateRemainder does. Nothing is rebuilt unless this object has a
    /// RectTransform.
    /// </summary>
    private void ForceLayout()
    {
        SyncRuntimeSiblingOrder();

        RectTransform rectTransform = transform as RectTransform;
        if (rectTransform != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }

    /// <summary>
    /// Gives marks parented here sibling indices 0, 1, 2… in list order, so other children end up
    /// after them; marks lifted out during a merge are skipped.
    /// </summary>
    private void SyncRuntimeSiblingOrder()
    {
        int sibling = 0;
        foreach (RuntimeMark mark in runtimeMarks)
        {
            if (mark.gameObject != null && mark.gameObject.transform.parent == transform)
            {
                mark.gameObject.transform.SetSiblingIndex(sibling);
                sibling++;
            }
        }
    }

    /// <summary>
    /// Only x and y are multiplied; z keeps baseScale.z.
    /// </summary>
    private void ApplyScale(GameObject mark, Vector3 baseScale, float multiplier)
    {
        if (mark == null)
        {
            return;
        }

        mark.transform.localScale = new Vector3(
            baseScale.x * multiplier,
            baseScale.y * multiplier,
            baseScale.z);
    }
}
