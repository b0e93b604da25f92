/*
 * Lets the user pick a ticket field, browse or search that field's values, and then validate a
 * value or look up related orders, all against a remote scanner API. DownloadAvailableFields fills
 * the field-name list, GetDataForField and DownloadFieldData fill the value list, and
 * ValidateField posts one pair for a true/false answer. Both downloads set DataMode, and the
 * scroller delegate methods read it to pick which list to show. Each download also rewires the
 * search box, so typing filters whichever list was loaded last, and EndSearch rebuilds both lists
 * from the last downloaded data.
 */
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
public class SearchByField : MonoBehaviour, IEnhancedScrollerDelegate
{
    public GameObject CancelSearchButton;
    public GameObject TicketGroupHeader;
    public TMP_InputField srcInput;
    public GameObject MainWrapper;
    public GameObject LoadingDialog;
    public GameObject ValidSelection;
    public GameObject InvalidSelection;
    public GameObject FieldsPanel;
    public OrderInfo OrdersPanel;
    public GameObject EnhancedScrollerParent;
    public string DOMAIN = "https://api.ticketscan.example";
    private string xAPIKey = "YOUR_API_KEY";

    /// <summary>
    /// Last downloaded field names; dataList is the filtered copy that is actually shown.
    /// </summary>
    private FieldsData data;
    private List<string> dataList;

    /// <summary>
    /// Last downloaded field values; fieldList is the filtered copy that is actually shown.
    /// </summary>
    private FieldData response;
    private List<Field> fieldList;

    public Image scrollerBG;
    public EnhancedScroller Scroller;
    public MyFieldButton CellViewPrefab;
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one Instance returns.
    /// </summary>
    private static SearchByField _instance;

    [Header("Search Results")]
    public List<Field> SearchResponse = new List<Field>();

    RenderSize ListCap = new RenderSize();
    /// <summary>
    /// Field chosen by GetDataForField; it is sent as the key on validation and as the FieldID of
    /// each value cell.
    /// </summary>
    private string SelectedFieldID;

    [SerializeField]
    private string injectedData;

    public static SearchByField Instance { get { return _instance; } }

    public enum DataModes
    {
        Fields,
        FieldsData
    }

    public DataModes DataMode;

    public bool Searching;
    private string AppID;
    /// <summary>
    /// Kept so BackToPreviousFieldData can stop a field-list download that is still running.
    /// </summary>
    private IEnumerator fieldsDownload;

    private void Awake()
    {
        _instance = this;
        AppID = PlayerPrefs.GetString("AppID");
        Scroller.Delegate = this;
    }

    private void OnEnable()
    {
        scrollerBG.color = AppManager.Instance.mainViewSolidBG.color;
        // Every enable starts a fresh field-list download and shows the loading dialog until it
        // ends.
        StartCoroutine(fieldsDownload = DownloadAvailableFields());
    }

    public void RevertToFields()
    {
        StartCoroutine(fieldsDownload = DownloadAvailableFields());
    }

    /// <summary>
    /// Row count comes from whichever list matches DataMode, and is 0 while that list is still
    /// null.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        switch (DataMode)
        {
            case DataModes.Fields:
                if (dataList != null)
                    return dataList.Count;
                break;
            case DataModes.FieldsData:
                if (fieldList != null)
                    return fieldList.Count;
                break;
        }
        return 0;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return 450f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {

        MyFieldButton cellView = scroller.GetCellView(CellViewPrefab) as MyFieldButton;
        switch (DataMode)
        {
            // In Fields mode the cell's FieldID is the field name itself, wrapped in a Field with
            // index 0.
            case DataModes.Fields:
                if (dataList != null)
                    if (dataList.Count >= dataIndex)
                    {
                        string _field = dataList[dataIndex];
                        cellView.SetData(new ScrollerData()
                        {
                            FieldID = _field,
                            Field = new Field() { index = 0, value = _field }
                        });
                    }
                break;
            // In FieldsData mode every cell carries SelectedFieldID, plus a new Field copied from
            // the entry's index and value.
            case DataModes.FieldsData:
                if (fieldList != null)
                    if (fieldList.Count > dataIndex)
                    {
                        Field _field = fieldList[dataIndex];
                        cellView.SetData(new ScrollerData()
                        {
                            FieldID = SelectedFieldID,
                            Field = new Field() { index = _field.index, value = _field.value }
                        });
                    }
                break;
        }

        return cellView;
    }

    public IEnumerator DownloadAvailableFields()
    {
        ShowFieldsPanel(false, true);
        LoadingDialog.SetActive(true);
        string url = DOMAIN + "/api/scanner/fields";

        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();
            // DataMode switches as soon as the request ends, before the error check, so a failed
            // request still changes which list the scroller reads.
            DataMode = DataModes.Fields;

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                ShowFieldsPanel(false, true);
                LoadingDialog.SetActive(false);
                InvalidSelection.SetActive(true);
            }
            else
            {
                string json = webRequest.downloadHandler.text;

                data = JsonUtility.FromJson<FieldsData>(json);
                // A copy is made so that search filtering can replace dataList while data.fields
                // stays whole for EndSearch.
                dataList = new List<string>(data.fields);

                LoadingDialog.SetActive(false);
                ShowFieldsPanel(true, false);
                Scroller.ReloadData();

                srcInput.gameObject.SetActive(true);
                // Removing listeners first means each keystroke runs exactly one filter, the one
                // for field names.
                srcInput.onValueChanged.RemoveAllListeners();
                srcInput.onValueChanged.AddListener(delegate (string i)
                {
                    SearchDataFieldContent();
                });

                TicketGroupHeader.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The clicked object's name serves as the field ID.
    /// </summary>
    public void GetDataForField(GameObject myField)
    {
        SelectedFieldID = myField.name;
        StartCoroutine(DownloadFieldData(myField.name));
    }

    public void BackToPreviousFieldData()
    {
        ShowFieldsPanel(true, false);
        // Stopping the field-list download keeps it from finishing later and switching DataMode
        // and the search listener back to field names.
        StopCoroutine(fieldsDownload);
        StartCoroutine(DownloadFieldData(SelectedFieldID));
    }

    public IEnumerator DownloadFieldData(string FieldID)
    {
        ShowFieldsPanel(false, true);
        LoadingDialog.SetActive(true);
        string url = DOMAIN + "/api/scanner/field-data";

        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        form.AddField("FieldID", FieldID);
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();
            // Set before the error check, so a failed request still shows FieldsData mode.
            DataMode = DataModes.FieldsData;

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                ShowFieldsPanel(false, true);
                LoadingDialog.SetActive(false);
                InvalidSelection.SetActive(true);
            }
            else
            {
                string json = webRequest.downloadHandler.text;

                response = JsonUtility.FromJson<FieldData>(json);
                fieldList = new List<Field>(response.data);

                int loadcount;
                // Caps the window at 10 entries: 25 values give maxField 10, and 4 values give 4.
                if (response.data.Length >= 10)
                    loadcount = 10;
                else
                    loadcount = response.data.Length;

                ListCap.minField = 0;
                ListCap.maxField = loadcount;

                LoadingDialog.SetActive(false);
                ShowFieldsPanel(true, false);
                Scroller.ReloadData();

                srcInput.gameObject.SetActive(true);
                srcInput.onValueChanged.RemoveAllListeners();
                srcInput.onValueChanged.AddListener(delegate (string i)
                {
                    SearchResponseDataContent();
                });

                TicketGroupHeader.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The clicked object's name is posted as the index, and the stored SelectedFieldID as the key.
    /// </summary>
    public void ValidateFieldSelection(GameObject myField)
    {
        StartCoroutine(ValidateField(myField.name, SelectedFieldID));
    }
    public IEnumerator ValidateField(string index, string key)
    {
        ShowFieldsPanel(false, true);
        LoadingDialog.SetActive(true);

        string url = DOMAIN + "/api/scanner/validate";
        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        form.AddField("index", index);
        form.AddField("key", key);
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();


            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                ShowFieldsPanel(false, true);
                LoadingDialog.SetActive(false);
                InvalidSelection.SetActive(true);
            }
            else
            {
                // Only a body of exactly "true" counts as valid, and any other text shows the
                // invalid panel.
                if (webRequest.downloadHandler.text == "true")
                {
                    ShowFieldsPanel(false, true);
                    LoadingDialog.SetActive(false);
                    ValidSelection.SetActive(true);
                    MainWrapper.SetActive(false);
                }
                else
                {
                    ShowFieldsPanel(false, true);
                    LoadingDialog.SetActive(false);
                    InvalidSelection.SetActive(true);
                    MainWrapper.SetActive(false);
                }
            }
        }
    }
    public void FetchRelatedTickets(string FieldID, Field field)
    {
        // Dropping the search listeners stops typing from refiltering the hidden fields list while
        // orders are shown.
        srcInput.onValueChanged.RemoveAllListeners();
        // With disableAll false and state false, the fields panel hides and the orders panel
        // shows.
        ShowFieldsPanel(false, false);
        OrdersPanel.FetchRelatedOrders(FieldID, field.value, "BackToFieldData", false);
    }

    /// <summary>
    /// Keeps the field names whose lower-cased text contains the lower-cased query, so "sec"
    /// matches "Section B". Clearing the box calls EndSearch to restore the full list.
    /// </summary>
    public void SearchDataFieldContent()
    {
        if (srcInput.text.Length > 0)
        {
            Searching = true;
            CancelSearchButton.SetActive(true);
        }
        else
        {
            Searching = false;
            CancelSearchButton.SetActive(false);
        }

        if (Searching)
        {
            dataList = new List<string>();
            for (int i = 0; i < data.fields.Length; i++)
            {
                // A fixed en-US culture keeps lower-casing the same whatever the device locale is.
                string query = srcInput.text.ToLower(new CultureInfo("en-US", false));
                string subject = data.fields[i].ToLower(new CultureInfo("en-US", false));
                if (query != "")
                {
                    if (subject.Contains(query))
                    {
                        dataList.Add(data.fields[i]);
                    }
                }
            }
        }
        else
        {
            EndSearch();
        }
        Scroller.ReloadData();
    }

    /// <summary>
    /// Works like SearchDataFieldContent, but matches against each downloaded entry's value.
    /// </summary>
    public void SearchResponseDataContent()
    {
        if (srcInput.text.Length > 0)
        {
            Searching = true;
            CancelSearchButton.SetActive(true);
        }
        else
        {
            Searching = false;
            CancelSearchButton.SetActive(false);
        }

        if (Searching)
        {
            fieldList = new List<Field>();
            for (int i = 0; i < response.data.Length; i++)
            {
                string query = srcInput.text.ToLower(new CultureInfo("en-US", false));
                string subject = response.data[i].value.ToLower(new CultureInfo("en-US", false));
                if (query != "")
                {
                    if (subject.Contains(query))
                    {
                        fieldList.Add(response.data[i]);
                    }
                }
            }
        }
        else
        {
            EndSearch();
        }
        Scroller.ReloadData();
    }

    /// <summary>
    /// Rebuilds both lists from the last downloads, whichever mode is active, and skips any that
    /// has not been downloaded yet.
    /// </summary>
    public void EndSearch()
    {
        srcInput.text = "";
        if (data != null)
            dataList = new List<string>(data.fields);
        if (response != null)
            fieldList = new List<Field>(response.data);
        Scroller.ReloadData();
        CancelSearchButton.SetActive(false);
    }


    /// <summary>
    /// With disableAll, both panels hide. Otherwise state picks exactly one of the fields panel or
    /// the orders panel, and the scroller parent is switched on again.
    /// </summary>
    private void ShowFieldsPanel(bool state, bool disableAll)
    {
        if (disableAll)
        {
            FieldsPanel.SetActive(false);
            OrdersPanel.gameObject.SetActive(false);
        }
        else
        {
            FieldsPanel.SetActive(state);
            EnhancedScrollerParent.SetActive(true);
            OrdersPanel.gameObject.SetActive(!state);
        }
    }

    private class RenderSize
    {
        public int minField;
        public int maxField;
        public int Count { get { return maxField - minField; } }
    }
}
