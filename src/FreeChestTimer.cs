/*
 * Shows a countdown to the next free chest in a label, updated once a second by a coroutine.
 * OnEnable restarts the coroutine and OnDisable stops it. The loop also ends when the object
 * becomes inactive or the label is missing, and then clears its handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeChestTimer : MonoBehaviour
{

    public UILabel freeChestTimer;

    private Coroutine _chestTimer;
    private System.TimeSpan timeLeft;

    private string days;
    private string hours;

    private string notification = "NEXT AVAILABLE IN: ";

    void OnEnable()
    {
        if(_chestTimer != null && freeChestTimer != null)
            StopCoroutine(_chestTimer);

        _chestTimer = StartCoroutine(ChestTimer());
    }

    void OnDisable()
    {
        if (_chestTimer != null)
            StopCoroutine(_chestTimer);
    }

    IEnumerator ChestTimer()
    {
        while(gameObject != null && gameObject.activeSelf && freeChestTimer != null)
        {
            // One minute is added so the displayed minutes round up. With 1 hour 30 minutes 20
            // seconds left, the label reads "NEXT AVAILABLE IN: 1H 31MIN". Zero days and zero
            // hours are omitted, and minutes always show.
            timeLeft = FreeChestManager.nextChestReceiveTime - System.DateTime.UtcNow + System.TimeSpan.FromMinutes(1);

            days = timeLeft.Days > 0 ? timeLeft.Days + "D " : string.Empty;
            hours = timeLeft.Hours > 0 ? timeLeft.Hours + "H " : string.Empty;
            
            freeChestTimer.text = notification + days + hours + timeLeft.Minutes + "MIN";

            yield return new WaitForSeconds(1);
        }

        _chestTimer = null;
        yield break;
    }
}
