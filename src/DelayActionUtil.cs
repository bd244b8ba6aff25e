/*
 * A singleton that survives scene loads and runs a callback after a delay using a coroutine. The
 * instance that woke most recently becomes Instance. The delay is counted by WaitForSeconds in
 * scaled game time.
 */
using System.Collections;
using UnityEngine;
public class DelayActionUtil : MonoBehaviour
{
    static DelayActionUtil instance = null;
    public static DelayActionUtil Instance { get { return instance; } }

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(this);
    }

    public void DoAction(float delay, System.Action action)
    {
        StartCoroutine(DoActionWithDelay(delay, action));
    }

    private IEnumerator DoActionWithDelay(float delay, System.Action action)
    {
        yield return new WaitForSeconds(delay);

        if (action != null)
            action();
    }
}
