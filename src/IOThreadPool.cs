using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs file and parse work off the main thread, one piece at a time and in order for each direction.
/// The completion callback is queued and runs on the main thread from Update, which the application
/// calls every frame.
/// </summary>
public static class IOThreadPool
{
    /// <summary>In reads data into the game, Out writes it out.</summary>
    public enum ThreadDirection
    {
        In,
        Out,
    }

    private static readonly Queue<Action> s_done = new Queue<Action>();
    private static readonly Task[] s_last = { Task.CompletedTask, Task.CompletedTask };

    public static void Run(Action work, Action done, ThreadDirection direction)
    {
        lock (s_last)
        {
            s_last[(int)direction] = s_last[(int)direction].ContinueWith(_ => Work(work, done, direction));
        }
    }

    private static void Work(Action work, Action done, ThreadDirection direction)
    {
        try
        {
            work();
        }
        catch (Exception e)
        {
            Debug.LogError("IOThreadPool " + direction + ": " + e);
        }
        lock (s_done)
        {
            s_done.Enqueue(done);
        }
    }

    public static void Update()
    {
        while (true)
        {
            Action done;
            lock (s_done)
            {
                if (s_done.Count == 0)
                {
                    return;
                }
                done = s_done.Dequeue();
            }
            if (done != null)
            {
                done();
            }
        }
    }
}
