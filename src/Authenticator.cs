/*
 * Handles App ID login against the scanner backend and keeps the resulting config and barcode list
 * in memory for other components. Start or Authenticate accepts a six-character ID and runs
 * ValidateAppID, which posts it, parses the config, saves the ID and then waits for
 * DownloadBarcodesData before switching to the main view. ValidCode checks scans against the
 * downloaded codes, and Track reports a scan. HardRefreshData schedules a server-side refresh and
 * polls its status until the barcodes can be downloaded again. Every request posts the AppID form
 * field with the x-api-key header, and failures in the validation, download and refresh requests
 * show the error view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class Authenticator : MonoBehaviour
{
    public string DOMAIN = "https://api.scanner-backend.example";
    private string xAPIKey = "YOUR_API_KEY";
    public GameObject AuthView;
    public GameObject LoadingView;
    public GameObject ErrorView;
    public TMP_InputField TMPInputField;
    public GameObject MainView;
    public GameObject DefaultView;
    public GameObject AuthParent;
    /// <summary>
    /// Set only after the six-character length check passes; every request form sends it.
    /// </summary>
    private string AppId;
    /// <summary>
    /// Null until ValidateAppID parses a successful response; AppManager reads it through Getdata,
    /// and DownloadBarcodesData does nothing while it is null.
    /// </summary>
    private ScannerData data;
    /// <summary>
    /// Replaced on each successful download; ValidCode reads its codes array.
    /// </summary>
    private Barcodes barcodes;
    public GameObject refreshODataButton;
    public GameObject refreshODataPending;

    void Start()
    {
        // GetString returns an empty string when the key is absent, so a fresh install or a
        // logged-out user fails the length check and stays on the auth view.
        string storedAppID =  PlayerPrefs.GetString("AppID");
        if(storedAppID.Length == 6) {
            AppId = storedAppID;
            AuthView.SetActive(false);
            LoadingView.SetActive(true);
            StartCoroutine(ValidateAppID());
        }
    }

    public void Authenticate() 
    {
        string value = TMPInputField.text;
        // Input of any other length is ignored and the views stay as they are.
        if(value.Length == 6) {
            AppId = value;
            AuthView.SetActive(false);
            LoadingView.SetActive(true);
            StartCoroutine(ValidateAppID());
        }
    }

    public IEnumerator ValidateAppID()
    {
        string URL = DOMAIN + "/api/scanner";
        WWWForm form = new WWWForm();
        form.AddField("AppID", AppId);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(URL, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();
            // On failure the previously stored AppID is left untouched and the error view replaces
            // both the auth and loading views.
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                AuthView.SetActive(false);
                LoadingView.SetActive(false);
                ErrorView.SetActive(true);
            }
            else
            {
                TMPInputField.text = "";
                string fullJSONResponse = webRequest.downloadHandler.text;
                data = JsonUtility.FromJson<ScannerData>(fullJSONResponse);

                // The ID is saved only after the server accepts it, so Start can revalidate it on
                // the next launch without input.
                PlayerPrefs.SetString("AppID", AppId);

                // Waiting on the nested coroutine means the barcode request has finished before
                // the views switch; if it fails on first login, barcodes is still null and only
                // the error view is shown.
                yield return StartCoroutine(DownloadBarcodesData());
                if (barcodes != null)
                {
                    AuthView.SetActive(true);
                    LoadingView.SetActive(false);
                    ErrorView.SetActive(false);
                    MainView.SetActive(true);
                    DefaultView.SetActive(true);
                    AuthParent.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Reloads the whole barcode list for the current AppID and keeps the previous list when the
    /// request fails. InputScanner waits for this before each ValidCode check, so every scan is
    /// compared with freshly fetched codes.
    /// </summary>
    public IEnumerator DownloadBarcodesData()
    {
        if (data != null)
        {
            string URL = DOMAIN + "/api/scanner/data";
            WWWForm form = new WWWForm();
            form.AddField("AppID", AppId);

            using (UnityWebRequest webRequest = UnityWebRequest.Post(URL, form))
            {
                webRequest.SetRequestHeader("x-api-key", xAPIKey);
                yield return webRequest.SendWebRequest();
                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    AuthView.SetActive(false);
                    LoadingView.SetActive(false);
                    ErrorView.SetActive(true);
                }
                else
                {
                    string fullJSONResponse = webRequest.downloadHandler.text;
                    barcodes = JsonUtility.FromJson<Barcodes>(fullJSONResponse);
                }
            }
        }
    }

    public ScannerData Getdata()
    {
        return data;
    }

    public bool ValidCode(string value)
    {
        string parsedValue;

        // Imported Image text added a ~ on the end of the 12 digit barcode. Regular scanner don't.
        string[] parsedString = value.Split('~');

        // If we have a ~ use the front half.
        parsedValue = parsedString[0];

        // After the split, "123~" is compared as "123", and a value without ~ is compared whole.
        // Matching is exact, case-sensitive string equality and scans the full list even after a
        // hit.
        Code found_code = null;
        for (int i = 0; i < barcodes.codes.Length; i++)
        {
            Code c = barcodes.codes[i];
            if (c.code == parsedValue)
            {
                found_code = c;
            }
        }

        if (found_code == null)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void TrackScan(string barcode)
    {
        StartCoroutine(Track(barcode));
    }

    /// <summary>
    /// Reports one scan; the response and any error are ignored. InputScanner waits for it on
    /// barcodes that failed ValidCode.
    /// </summary>
    public IEnumerator Track(string barcode)
    {
        string URL = DOMAIN + "/api/scanner/track";

        WWWForm form = new WWWForm();
        form.AddField("AppID", AppId);
        form.AddField("barcode", barcode);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(URL, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();
        }
    }
    
    public void HardRefreshData()
    {
        StartCoroutine(HardRefreshRequest());
    }

    /// <summary>
    /// Asks the backend to schedule a data refresh; on success it swaps the refresh button for the
    /// pending indicator and starts polling.
    /// </summary>
    public IEnumerator HardRefreshRequest()
    {
        string URL = DOMAIN + "/api/scanner/odata/schedule";
        WWWForm form = new WWWForm();
        form.AddField("AppID", AppId);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(URL, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                AuthView.SetActive(false);
                LoadingView.SetActive(false);
                ErrorView.SetActive(true);
            }
            else
            {
                refreshODataButton.SetActive(false);
                refreshODataPending.SetActive(true);
                StartCoroutine(CheckDataRefreshStatus());
            }
        }
    }

    /// <summary>
    /// Polls the status endpoint, waiting 10 seconds after each not-ready answer, until it reports
    /// available. It then restores the refresh button and starts a barcode reload without waiting
    /// for it. The same form object is posted on every poll.
    /// </summary>
    public IEnumerator CheckDataRefreshStatus()
    {
        string URL = DOMAIN + "/api/scanner/odata/status";
        WWWForm form = new WWWForm();
        form.AddField("AppID", AppId);

        bool scheduleNodeReady = false;

        while(!scheduleNodeReady) {
            using (UnityWebRequest webRequest = UnityWebRequest.Post(URL, form))
            {
                webRequest.SetRequestHeader("x-api-key", xAPIKey);
                yield return webRequest.SendWebRequest();
                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    AuthView.SetActive(false);
                    LoadingView.SetActive(false);
                    ErrorView.SetActive(true);
                }
                else
                {
                    string res = webRequest.downloadHandler.text;
                    ODataStatus newStatus = JsonUtility.FromJson<ODataStatus>(res);

                    if (newStatus.available) {
                        scheduleNodeReady = true;
                        refreshODataButton.SetActive(true);
                        refreshODataPending.SetActive(false);
                        StartCoroutine(DownloadBarcodesData());
                    }
                    else {
                        yield return new WaitForSeconds(10);
                    }
                }
            }
        }
    }
}
