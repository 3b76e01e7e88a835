/*
 * Counts frame time up to Duration once Run is called; callers poll Finished, which stays true
 * until the next Run resets it.
 */
using UnityEngine;

public class Timer : MonoBehaviour
{
    float duration;
    float elapsed;
    bool running;
    bool finished;

    public float Duration
    {
        get { return duration; }
        set { duration = value; }
    }

    public bool Finished
    {
        get { return finished; }
    }

    //starts the timer, or restarts it if it is running or finished
    public void Run()
    {
        elapsed = 0;
        running = true;
        finished = false;
    }

    void Update()
    {
        if (running)
        {
            elapsed += Time.deltaTime;
            // With Duration at 0 or less, the first Update after Run finishes the timer.
            if (elapsed >= Duration)
            {
                running = false;
                finished = true;
            }
        }
    }
}
