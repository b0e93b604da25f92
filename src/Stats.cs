/*
 * Downloads scan statistics for the stored AppID and shows the reported day, the counts of valid
 * and invalid scans, and one scroller row per scan. The loading dialog covers the content while
 * the request runs, and the content is shown again afterwards whether or not the request failed.
 */
using System.Collections;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class Stats : MonoBehaviour, IEnhancedScrollerDelegate
{
    public string DOMAIN = "https://api.ticketscan.example";
    private string xAPIKey = "YOUR_API_KEY";
    public TMP_Text today;
    public TMP_Text validText;
    public TMP_Text invalidText;
    private string AppID;

    private StatsData data;
    
    public GameObject MainContent;
    public GameObject LoadingDialog;
    public EnhancedScroller Scroller;
    public BarcodeCellView CellViewPrefab;

    private void Awake()
    {
        AppID = PlayerPrefs.GetString("AppID");
        Scroller.Delegate = this;
    }

    private void OnEnable()
    {
        StartCoroutine(DownloadStats());
    }

    public IEnumerator DownloadStats()
    {
        MainContent.SetActive(false);
        LoadingDialog.SetActive(true);

        string url = DOMAIN + "/api/scanner/stats";
        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                // On failure only the day text is cleared, so the valid and invalid labels and the
                // rows keep the values from the last success.
                today.text = "";
            }
            else
            {
                string json = webRequest.downloadHandler.text;

                data = JsonUtility.FromJson<StatsData>(json);
                today.text = data.today;

                int valid = 0;
                int invalid = 0;
                // Every scan with valid false counts as invalid, so the two counts always add up
                // to the number of rows.
                for (int i = 0; i < data.stats.Length; i++)
                {
                    if (data.stats[i].valid)
                        valid++;
                    else
                        invalid++;
                }

                validText.text = "Valid Scans | " + valid;
                invalidText.text = "Invalid Scans | " + invalid;
                // Reloads only after data is filled, so GetNumberOfCells and GetCellView read the
                // new scans.
                Scroller.ReloadData();
            }

            MainContent.SetActive(true);
            LoadingDialog.SetActive(false);
        }
    }

    /// <summary>
    /// One row per downloaded scan; no download yet gives zero rows.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        if (data != null)
            return data.stats.Length;
        return 0;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return 100f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        BarcodeCellView cellView = scroller.GetCellView(CellViewPrefab) as BarcodeCellView;
        // Indexes data directly, and this is safe because a null data gives zero rows, so no cell
        // is requested.
        cellView.SetData(data.stats[dataIndex]);
        return cellView;
    }
}

/// <summary>
/// JsonUtility fills these fields by matching their names to the keys in the response JSON.
/// </summary>
[System.Serializable]
public class StatsData
{
    public string today;
    public stat[] stats;
}
[System.Serializable]
public class stat
{
    public int created;
    public string type;
    public bool valid;
    public string value;
    public string date;
}
