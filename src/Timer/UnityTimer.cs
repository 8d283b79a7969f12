/*
 * A persistent singleton that runs simple repeating timers from its Update. Init queues a stopped
 * Timer and returns it for the caller to start. Each running timer adds frame time, and when it
 * passes its delay it resets, calls onComplete and counts down repeatCount, stopping at zero.
 * Finished timers stay in the list, and Reset drops the list and the Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Timer
{
    public class UnityTimer : MonoBehaviour
    {
        public class Timer
        {
            public float _delay;
            public Action onComplete;
            public bool running;
            public int repeatCount;
            public float timer;


            public void StopTimer()
            {
                if (running) running = false;
            }

            public void StartTimer()
            {
                running = true;
            }
        }

        public static UnityTimer Instance;

        List<Timer> timers;
        List<Timer> newInitedTimers;


        // Use this for initialization
        void Start()
        {
            // Instance is assigned in Start, and Init uses the lists created here, so Init called
            // before this runs fails with a null reference.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                timers = new List<Timer>();
                newInitedTimers = new List<Timer>();
            }
            else
            {
                Destroy(gameObject);
            }
        }


        public Timer Init(float delaySeconds, int repeatCnt = 1, Action OnComplete = null)
        {
            // A new timer stays pending until the end of the next Update, so it never ticks in the
            // frame it was created, and a callback can call Init while the active list is being
            // walked.
            newInitedTimers.Add(new Timer() { _delay = delaySeconds, repeatCount = repeatCnt, onComplete = OnComplete, timer = 0f, running = false });
            return newInitedTimers[newInitedTimers.Count - 1];
        }

        // Update is called once per frame
        void Update()
        {

            if (timers == null) return;
            for (int i = 0; i < timers.Count; i++)
            {
                if (timers[i].running)
                {
                    if (timers[i].repeatCount > 0)
                    {
                        timers[i].timer += Time.deltaTime;

                        // Fires once elapsed time exceeds the delay and restarts from zero,
                        // dropping the overshoot: with delay 1 and 0.3 s frames it fires at 1.2 s
                        // and again at 2.4 s.
                        if (timers[i].timer > timers[i]._delay)
                        {
                            timers[i].timer = 0;
                            if (timers[i].onComplete != null) timers[i].onComplete();
                            timers[i].repeatCount--;
                        }
                    }
                    else
                    {
                        timers[i].StopTimer();
                    }
                }

            }

            if (newInitedTimers.Count > 0)
            {
                for (int i = 0; i < newInitedTimers.Count; i++)
                {
                    timers.Add(newInitedTimers[i]);
                }

                newInitedTimers.Clear();
            }
        }

        public void Reset()
        {
            // After this, Update returns at once and pending timers are never moved; clearing
            // Instance lets the next UnityTimer's Start take over.
            timers = null;
            Instance = null;
        }
    }
}
