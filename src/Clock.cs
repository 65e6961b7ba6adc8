/*
 * Rotates two hand objects about the Z axis to show the device's local time. The hands are set in
 * Start and again whenever the countdown reaches zero. Resuming from pause sets the countdown to
 * zero so that the next Update refreshes the hands.
 */
using UnityEngine;

using System;

public class Clock: MonoBehaviour {
    [SerializeField] private GameObject m_bigHand;
    [SerializeField] private GameObject m_littleHand;

	[SerializeField] private float m_timeToUpdate = 60;

    private void Start() {
        SetHands();
    }

	void Update()
    {
        m_timeToUpdate -= Time.deltaTime;
        if (m_timeToUpdate <= 0)
        {
            m_timeToUpdate = 0;
            SetHands();
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            m_timeToUpdate = 0;
        }
    }

	void SetHands()
    {
        DateTime now = DateTime.Now;

        int minute = now.Minute;

        // A negative angle turns the hand clockwise, so minute 15 gives -90 degrees.
        float angle = -(minute / 60f) * 360;

        m_bigHand.transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));

        int hour = now.Hour;
        if(hour > 12)
        {
            hour -= 12;
        }

        // Converts the hour into minutes past twelve: at 3:30 this gives 210, and 210/720*360
        // gives -105 degrees. Hour 0 gives the same 0 degrees as 12.
        hour *= 60;
        hour += minute;

        angle = -(hour / 720f) * 360;

        m_littleHand.transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
    }
}
