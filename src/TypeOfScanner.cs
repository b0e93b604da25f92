/*
 * Switches between the main view and camera scanning, and GoBack leaves ARCamera as it was.
 */
using UnityEngine;

public class TypeOfScanner : MonoBehaviour
{
    public Authenticator auth;
    public GameObject MainView;
    public GameObject CameraScanner;
    public GameObject ARCamera;

    public void EnableScanner()
    {
        CameraScanner.SetActive(true);
        ARCamera.SetActive(true);
        MainView.SetActive(false);
    }

    public void GoBack()
    {
        MainView.SetActive(true);
        CameraScanner.SetActive(false);
    }
}
