/*
 * Plays a sound and runs a two-second countdown each time the object is enabled, then turns the
 * camera scanner back on and hides Child.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class StateManager : MonoBehaviour
{
    public AudioClip SoundClip;
    public AudioSource AudioPlayer;
    public GameObject Parent;
    public GameObject Child;
    public TypeOfScanner scanner;
    public TMP_Text CountDownText;

    private int CountDownTime;
    private void Start()
    {
        AudioPlayer.clip = SoundClip;
        AudioPlayer.Play();
    }

    private void OnEnable()
    {
        AudioPlayer.Play();
        CountDownTime = 2;
        CountDownText.text = CountDownTime.ToString();
        StartCoroutine(StartCountDown());
    }


    public void Reset()
    {
        scanner.EnableScanner();
        Child.SetActive(false);
    }

    /// <summary>
    /// With CountDownTime at 2, it shows "2", waits, shows "1", waits, and then calls Reset, so the
    /// text still reads "1" when it ends.
    /// </summary>
    IEnumerator StartCountDown()
    {
        while (CountDownTime > 0)
        {
            CountDownText.text = CountDownTime.ToString();
            yield return new WaitForSeconds(1.0f);
            CountDownTime--;
        }
        Reset();
    }
}
