/*
 * Single-instance display that spaces out on-screen messages. Show queues a message at once.
 * QueueMessage holds a message in a buffer until ShowQueue moves the whole buffer into the queue
 * in order. Update releases at most one queued message every duration seconds. Each message uses a
 * pooled copy of prefab that fades in, stays two seconds, fades out and returns to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MessageDisplay : MonoBehaviour
{
    private static MessageDisplay instance;

    public GameObject prefab;
    public float duration;

    private Stack<GameObject> pool = new Stack<GameObject>();
    private Queue<string> messageQueue = new Queue<string>();
    private float time = 0;
    private List<string> buffer = new List<string>();

    void Awake()
    {
        // A newer instance wins: the previous object is destroyed and the static reference moves
        // to this one.
        if (instance)
        {
            Debug.LogWarning("only one Message Display object should be active in the scene");
            Destroy(instance.gameObject);
        }

        // Starting at duration lets the first queued message show on the very next frame.
        time = duration;
        instance = this;
    }

    /// <summary>
    /// Buffered messages stay hidden until ShowQueue is called.
    /// </summary>
    public static void QueueMessage(string message)
    {
        instance.buffer.Add(message);
    }

    public static void ShowQueue()
    {
        for (int i = 0; i < instance.buffer.Count; i++)
        {
            instance.messageQueue.Enqueue(instance.buffer[i]);
        }
        instance.buffer.Clear();
    }

    public static void Show(string message)
    {
        instance.messageQueue.Enqueue(message);
    }

    void Update()
    {
        if (messageQueue.Count > 0)
        {
            time+=Time.deltaTime;

            bool trigger = false;
            if (time >= duration)
            {
                trigger = true;
                time = 0;
            }

            if (trigger)
            {
                string message = messageQueue.Dequeue();
                AddMessage(message);

                if (messageQueue.Count == 0)
                {
                    // When the queue runs empty, the timer is reset to duration so the next
                    // message shows at once. Example: duration 1 and three messages queued
                    // together show at 0 s, about 1 s and about 2 s.
                    time = duration;
                }
            }
        }
    }

    private void AddMessage(string message)
    {
        // Get a text object from the pool.
        GameObject obj = GetFromPool();

        // Set the message
        Text text = GetText(obj);
        if (text != null)
        {
            text.text = message;
        }

        StartCoroutine(AnimateText(obj));
    }

    /// <summary>
    /// Each message lives about 0.25 + 2 + 0.25 = 2.5 s, whatever duration is, so messages overlap
    /// when duration is shorter than that.
    /// </summary>
    private IEnumerator AnimateText(GameObject obj)
    {
        // Set the alpha to 0.
        CanvasGroup canvasGroup = obj.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        // Animate the text.
        yield return Fade.FadeCanvasGroup(canvasGroup, 1, 0.25f);

        // Wait
        yield return new WaitForSeconds(2);

        // Animate out.
        canvasGroup.alpha = 1;
        // Alpha is set to 1 before this fade starts.
        yield return Fade.FadeCanvasGroup(canvasGroup, 0, 0.25f);

        // Return the text to the pool.
        AddToPool(obj);
    }

    private GameObject GetFromPool()
    {
        GameObject obj;
        if (pool.Count > 0)
        {
            // Re-use from the pool.
            obj = pool.Pop();
            obj.SetActive(true);
            // Moved to the last sibling so a reused message draws above older ones still on
            // screen.
            obj.transform.SetAsLastSibling();
        }
        else
        {
            // Create new instance.
            obj = Instantiate(prefab);
            // Passing false keeps the prefab's local position, rotation and scale under this
            // object.
            obj.transform.SetParent(transform, false);
        }
        return obj;
    }

    private void AddToPool(GameObject obj)
    {
        obj.SetActive(false);
        pool.Push(obj);
    }

    /// <summary>
    /// Looks for a Text on the object itself first, then in its children. If none is found,
    /// AddMessage leaves the text unset.
    /// </summary>
    private Text GetText(GameObject obj)
    {
        Text text = obj.GetComponent<Text>();
        if (text == null)
        {
            text = obj.GetComponentInChildren<Text>();
        }

        return text;
    }
}
