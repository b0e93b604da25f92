/*
 * Turns a scanned or chosen barcode value into a list of related codes or sales-order tickets,
 * then checks the selected ones against a web API. A scan comes in through FetchBarcodeOrderInfo
 * or FetchBarcodeOrderInfoAndValidate, which trim the value and post it to resolve a field ID.
 * FetchRelatedOrders then picks the sales-order view or the plain code list, based on AppManager's
 * salesOrderEnabled flag, and fills a scroll view with toggle entries. FieldsOnScreen holds every
 * built entry and SelectedFields holds the toggled-on subset, which ValidateAllFieldSelections
 * posts one entry at a time. The validatingFields flag freezes the selection during that run, and
 * ValidationCallBack names the method invoked once every entry passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using System;
using System.Text;
using UnityEngine.Events;
using System.Linq;

public class OrderInfo : MonoBehaviour
{
    public TMP_Text InvalidBarcode;
    public TypeOfScanner ScannerType;
    public GameObject ScannerPanel, MainContent, SalesOrderContent, LoadingDialog, ValidSelection, InvalidSelection, SalesOrderBackButton;
    public GameObject SalesOrderDetailsGroup, SalesOrderTicketSelectPanel, TicketGroupHeader, MultiTicketSelectPanel, ValidateAllButton, ValidateButtonGraphic, ValidateSalesOrderButton, ValidateSalesOrderGraphic;
    public GameObject FieldTemplate, TicketTemplate, ValidationCheckmark, ValidationFailImage;
    public SearchByField SearchByField;
    public AppManager appManager;
    /// <summary>
    /// Read from PlayerPrefs in Awake and sent as a form field with every request below.
    /// </summary>
    private string AppID;
    /// <summary>
    /// Public, so a value set in the Inspector replaces this initializer; each endpoint is built by
    /// appending a path that starts with a slash.
    /// </summary>
    public string DOMAIN = "https://api.ticketscanner.example";
    /// <summary>
    /// Sent as the x-api-key header on each request this component makes.
    /// </summary>
    private string xAPIKey = "YOUR_API_KEY";
    /// <summary>
    /// Every entry instantiated by either list view; RemoveFieldsOnScreen destroys these before a
    /// new list is built.
    /// </summary>
    List<GameObject> FieldsOnScreen = new List<GameObject>();
    /// <summary>
    /// Entries currently toggled on; each entry's GameObject name is the barcode posted during
    /// validation, and after a run with failures this list is replaced by the failed entries.
    /// </summary>
    List<GameObject> SelectedFields = new List<GameObject>();
    /// <summary>
    /// Name of a method on this component, run by Invoke when every selected entry passes; scans
    /// set it to BackToScanner, other callers pass their own name to FetchRelatedOrders.
    /// </summary>
    private string ValidationCallBack = "";
    /// <summary>
    /// True from ValidateAllFieldSelections until ValidateFieldsOneAtATime finishes;
    /// RemoveFieldsOnScreen and OnDisable also clear it.
    /// </summary>
    bool validatingFields;

    /// <summary>
    /// Last code-list response, overwritten by each FetchRelatedOrdersCoroutine run.
    /// </summary>
    Barcodes ticketCodeData;
    string SelectedFieldID;

    void Awake() {
        AppID = PlayerPrefs.GetString("AppID");
        // Hidden at start so the dialog shows only while a request is running.
        LoadingDialog.SetActive(false);
    }

    /// <summary>
    /// Hides both views and drops the selection and the validation flag so the next opening starts
    /// idle; built entries stay in FieldsOnScreen until the next fetch destroys them.
    /// </summary>
    void OnDisable() {
        MainContent.SetActive(false);
        SalesOrderContent.SetActive(false);
        SelectedFields.Clear();
        validatingFields = false;
    }

    public void FetchBarcodeOrderInfo(string barcodeVal) {
        barcodeVal = SterilizeBarcodeVal(barcodeVal);

        StartCoroutine(GetFieldIDThenFindRelatedOrders(barcodeVal));
    }

    public void FetchBarcodeOrderInfoAndValidate(string barcodeVal) {
        barcodeVal = SterilizeBarcodeVal(barcodeVal);

        // Same as FetchBarcodeOrderInfo but asks for an automatic validation run;
        // FetchRelatedOrders ignores this flag in sales-order mode.
        StartCoroutine(GetFieldIDThenFindRelatedOrders(barcodeVal, true));
    }
    
    /// <summary>
    /// Two requests in a row: this one maps the raw scan to a field ID, and FetchRelatedOrders then
    /// looks up the entries for that field and value.
    /// </summary>
    public IEnumerator GetFieldIDThenFindRelatedOrders(string barcodeVal, bool autoValidate = false) {
        MainContent.SetActive(false);
        LoadingDialog.SetActive(true);

        string URL = DOMAIN + "/api/scanner/field-map";

        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        form.AddField("RawValue", barcodeVal);

        using(UnityWebRequest webRequest = UnityWebRequest.Post(URL, form)) {
            webRequest.SetRequestHeader("x-api-key", xAPIKey);
            yield return webRequest.SendWebRequest();
            // A network or HTTP failure shows the scanned value on the invalid panel instead of a
            // list.
            if(webRequest.isNetworkError || webRequest.isHttpError) {
                MainContent.SetActive(false);
                LoadingDialog.SetActive(false);
                InvalidBarcode.text = barcodeVal;
                InvalidSelection.SetActive(true);

            } else {
                // JsonUtility fills FieldMap from the response; only its FieldID is used.
                FieldMap fieldMapData = JsonUtility.FromJson<FieldMap>(webRequest.downloadHandler.text);
                // BackToScanner as the callback makes a fully passing validation reopen the
                // scanner.
                FetchRelatedOrders(fieldMapData.FieldID, barcodeVal, "BackToScanner", autoValidate);
            }
        }
        yield return null;
    }
    
    public void FetchRelatedOrders(string FieldID, string fieldValue, string callBack, bool autoValidate = false) {
        // Stored before either coroutine starts because ValidateFieldsOneAtATime reads it only at
        // the end of a run, and the back-button wiring checks it for BackToFieldData.
        ValidationCallBack = callBack;

        // In sales-order mode autoValidate is not passed on, so the ticket list always waits for a
        // button press.
        if(AppManager.Instance.salesOrderEnabled) {
            StartCoroutine(FetchCompleteSalesOrderCoroutine(FieldID, fieldValue));
        } else {
            StartCoroutine(FetchRelatedOrdersCoroutine(FieldID, fieldValue, autoValidate));
        }
    }

    public IEnumerator FetchCompleteSalesOrderCoroutine(string FieldID, string fieldValue) {
        SalesOrderContent.SetActive(false);
        LoadingDialog.SetActive(true);

        // Old entries are destroyed and the selection emptied so a new order's tickets do not mix
        // with the previous list.
        RemoveFieldsOnScreen();
        SelectedFields.Clear();

        string URL = DOMAIN + "/api/scanner/order/complete";

        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        form.AddField("FieldID", FieldID);
        form.AddField("Value", fieldValue);
        // With no valid field IDs configured, no request is sent and the error panel is shown
        // instead.
        if(appManager.ValidFieldID.Count > 0) {
            // When the looked-up field is not a valid one, the server is asked to return values of
            // the first valid field; for example FieldID 7 with ValidFieldID [3, 5] sends
            // ReturnValue 3.
            if(!appManager.ValidFieldID.Contains(FieldID))
                form.AddField("ReturnValue", appManager.ValidFieldID[0]);

            using(UnityWebRequest webRequest = UnityWebRequest.Post(URL, form)) {
                webRequest.SetRequestHeader("x-api-key", xAPIKey);
                yield return webRequest.SendWebRequest();
                if(webRequest.isNetworkError || webRequest.isHttpError) {
                    SalesOrderContent.SetActive(false);
                    LoadingDialog.SetActive(false);
                    InvalidBarcode.text = fieldValue;
                    InvalidSelection.SetActive(true);

                } else {
                    CompleteSalesOrderData response = JsonUtility.FromJson<CompleteSalesOrderData>(webRequest.downloadHandler.text);

                    SalesOrderDetailsGroup.GetComponent<SalesOrderDetailPanel>().MapSalesOrderData(response.order);
                    Button BackButton = SalesOrderBackButton.GetComponentInChildren<Button>();
                    if(BackButton) {
                        // Clears runtime listeners from earlier fetches so one click cannot run
                        // BackToFieldData several times; with any other callback the button gets
                        // no runtime listener.
                        BackButton.onClick.RemoveAllListeners();
                        if(ValidationCallBack == "BackToFieldData") {
                            BackButton.onClick.AddListener(() => { BackToFieldData(); });
                        }
                    }

                    GameObject UIContent = SalesOrderTicketSelectPanel.GetComponent<ScrollRect>().content.gameObject;
        
                    for(int i = 0; i < response.tickets.Length; i++ ) {           
                        string TicketNum = response.tickets[i].BARCODE;

                        //Make Instance of ticket template
                        //then set parent of new ticket to Scrollview content so they're properly organized
                        GameObject myTicket = Instantiate(TicketTemplate, Vector3.zero, Quaternion.identity);
                        // Passing false keeps the entry from holding its world position, so the
                        // content's layout places it.
                        myTicket.transform.SetParent(UIContent.transform, false);

                        //set data of the new ticket
                        //I want to change the name to Code here since we use it later when validating codes
                        myTicket.name = TicketNum;
                        MyTicketButton myTicketData = myTicket.GetComponent<MyTicketButton>();
                        myTicketData.SetData(response.tickets[i]);
                        myTicketData.FieldToggle.gameObject.SetActive(true);
                        // isOn is set before the listener is attached, so this does not run
                        // ToggleSelectedField; the entry is added to SelectedFields directly
                        // below, exactly once.
                        myTicketData.FieldToggle.isOn = true;
                        myTicketData.FieldToggle.onValueChanged.AddListener((bool isOn) => 
                        {
                            // myTicket and myTicketData are declared inside the loop, so each
                            // lambda refers to its own entry.
                            ToggleSelectedField(myTicket, myTicketData.FieldToggle);
                        });

                        //add this Ticket to the list of tickets on screen and the ones selected
                        FieldsOnScreen.Add(myTicket);
                        SelectedFields.Add(myTicket);
                    }

                    //now that we have the Tickets, hide the loading message and show the Ticket Panel
                    ValidateSalesOrderButton.SetActive(true);
                    // The true argument finds the label even while inactive, which is how a
                    // validation run leaves it.
                    ValidateSalesOrderButton.GetComponentInChildren<Text>(true).gameObject.SetActive(true);
                    ValidateSalesOrderGraphic.SetActive(false);
                    // An order with zero tickets leaves the validate button disabled.
                    if(SelectedFields.Count > 0) {
                        ValidateSalesOrderButton.GetComponent<Button>().interactable = true;
                    } else {
                        ValidateSalesOrderButton.GetComponent<Button>().interactable = false;
                    }

                    LoadingDialog.SetActive(false);
                    SalesOrderContent.SetActive(true);
                    SalesOrderDetailsGroup.SetActive(true);

                    // The search results and search input are hidden so only the order details and
                    // its tickets show.
                    SearchByField.EnhancedScrollerParent.SetActive(false);
                    SearchByField.srcInput.gameObject.SetActive(false);
                    SalesOrderTicketSelectPanel.SetActive(true);
                    SalesOrderBackButton.SetActive(true);
                }
            }
        } else {
            AppManager.Instance.errorPanel.ThrowNoActiveBarcodeFieldsError(false);
        }
    }
    
    /// <summary>
    /// Same flow as the sales-order fetch, but it builds one plain code entry per returned code and
    /// can start validation on its own.
    /// </summary>
    public IEnumerator FetchRelatedOrdersCoroutine(string FieldID, string fieldValue, bool autoValidate = false) {
        MainContent.SetActive(false);
        LoadingDialog.SetActive(true);

        RemoveFieldsOnScreen();
        SelectedFields.Clear();

        string URL = DOMAIN + "/api/scanner/order";

        WWWForm form = new WWWForm();
        form.AddField("AppID", AppID);
        form.AddField("FieldID", FieldID);
        form.AddField("Value", fieldValue);
        if(appManager.ValidFieldID.Count > 0) {
            if(!appManager.ValidFieldID.Contains(FieldID))
                form.AddField("ReturnValue", appManager.ValidFieldID[0]);

            using(UnityWebRequest webRequest = UnityWebRequest.Post(URL, form)) {
                webRequest.SetRequestHeader("x-api-key", xAPIKey);
                yield return webRequest.SendWebRequest();
                if(webRequest.isNetworkError || webRequest.isHttpError) {
                    MainContent.SetActive(false);
                    LoadingDialog.SetActive(false);
                    InvalidBarcode.text = fieldValue;
                    InvalidSelection.SetActive(true);

                } else {
                    string responseBody = webRequest.downloadHandler.text;

                    ticketCodeData = JsonUtility.FromJson<Barcodes>(responseBody);

                    // The header shows the value that was searched, not a code from the response.
                    TicketGroupHeader.GetComponentInChildren<TMP_Text>().SetText(fieldValue);
                    Button BackButton = TicketGroupHeader.GetComponentInChildren<Button>();
                    if(BackButton) {
                        BackButton.onClick.RemoveAllListeners();
                        if(ValidationCallBack == "BackToFieldData") {
                            BackButton.onClick.AddListener(() => { BackToFieldData(); });
                        }
                    }
                    GameObject UIContent = MultiTicketSelectPanel.GetComponent<ScrollRect>().content.gameObject;
        
                    for(int i = 0; i < ticketCodeData.codes.Length; i++ ) {           
                        Code ticket = ticketCodeData.codes[i];

                        //Make Instance of field template
                        //then set parent of new field to Scrollview content so they're properly organized
                        GameObject myField = Instantiate(FieldTemplate, Vector3.zero, Quaternion.identity);
                        myField.transform.SetParent(UIContent.transform, false);

                        //set data of the new Field
                        //I want to change the name to Code here since we use it later when validating codes
                        myField.name = ticket.code;
                        MyFieldButton myFieldData = myField.GetComponent<MyFieldButton>();
                        myFieldData.FieldButtonText.SetText(ticket.code);
                        myFieldData.FieldToggle.gameObject.SetActive(true);
                        myFieldData.FieldToggle.isOn = true;
                        // Each lambda captures the myField and myFieldData declared in its own
                        // loop pass.
                        myFieldData.FieldToggle.onValueChanged.AddListener((bool isOn) => 
                        {
                            ToggleSelectedField(myField, myFieldData.FieldToggle);
                        });

                        //add this Field to the list of fields on screen and the ones selected
                        FieldsOnScreen.Add(myField);
                        SelectedFields.Add(myField);
                    }

                    //now that we have the Fields, hide the loading message and show the Field Panel
                    ValidateAllButton.SetActive(true);
                    ValidateAllButton.GetComponentInChildren<Text>(true).gameObject.SetActive(true);
                    ValidateButtonGraphic.SetActive(false);
                    if(SelectedFields.Count > 0) {
                        ValidateAllButton.GetComponent<Button>().interactable = true;
                    } else {
                        ValidateAllButton.GetComponent<Button>().interactable = false;
                    }

                    LoadingDialog.SetActive(false);
                    MainContent.SetActive(true);

                    SearchByField.EnhancedScrollerParent.SetActive(false);
                    MultiTicketSelectPanel.SetActive(true);
                    TicketGroupHeader.SetActive(true);

                    // Every toggle was just set on, so an automatic run validates all returned
                    // codes.
                    if(autoValidate) {
                        ValidateAllFieldSelections();
                    }
                }
            }
        } else {
            AppManager.Instance.errorPanel.ThrowNoActiveBarcodeFieldsError(false);
        }
    }

    /// <summary>
    /// Both views' buttons are switched to their busy graphic and disabled, whichever view is
    /// showing, so a second run cannot start until this one ends.
    /// </summary>
    public void ValidateAllFieldSelections() {
        ValidateAllButton.GetComponentInChildren<Text>(true).gameObject.SetActive(false);
        ValidateSalesOrderButton.GetComponentInChildren<Text>(true).gameObject.SetActive(false);
        ValidateButtonGraphic.SetActive(true);
        ValidateSalesOrderGraphic.SetActive(true);
        ValidateAllButton.GetComponent<Button>().interactable = false;
        ValidateSalesOrderButton.GetComponent<Button>().interactable = false;
        // Set before the coroutine starts so any toggle clicked during the run is set back by
        // ToggleSelectedField.
        validatingFields = true;
        StartCoroutine(ValidateFieldsOneAtATime());
    }

    public IEnumerator ValidateFieldsOneAtATime() {
        //validate all selected fields in the multi validate list
        List<GameObject> failedFields = new List<GameObject>();
        string URL = DOMAIN + "/api/scanner/track";
        int selectedIndex = 0;
        bool noErrors = true;

        // SelectedFields is enumerated across yields; the validatingFields guard keeps toggle
        // events from adding or removing entries while this loop runs.
        foreach(GameObject myField in SelectedFields) {
            WWWForm form = new WWWForm();
            form.AddField("AppID", AppID);
            form.AddField("barcode", myField.name);

            using(UnityWebRequest webRequest = UnityWebRequest.Post(URL, form)) {
                webRequest.SetRequestHeader("x-api-key", xAPIKey);
                yield return webRequest.SendWebRequest();
                // A transport or HTTP failure is treated the same as an invalid barcode: the entry
                // is marked failed and kept for a retry.
                if(webRequest.isNetworkError || webRequest.isHttpError) {
                    MyFieldButton myFieldData = myField.GetComponent<MyFieldButton>();
                    myFieldData.FieldToggle.gameObject.SetActive(false);
                    myFieldData.ValidationFailImage.SetActive(true);
                    noErrors = false;

                    failedFields.Add(myField);
                } else {
                    TrackResults response = JsonUtility.FromJson<TrackResults>(webRequest.downloadHandler.text);
                    
                    // Only the exact string true passes; values such as True or false take the
                    // failure branch.
                    if(response.valid == "true") {
                        MyFieldButton myFieldData = myField.GetComponent<MyFieldButton>();
                        myFieldData.FieldToggle.gameObject.SetActive(false);
                        myFieldData.ValidationCheckmark.SetActive(true);
                        // A passing entry is hidden 0.75 s later but stays in SelectedFields and
                        // FieldsOnScreen.
                        StartCoroutine(HideButtonObject(myField));
                    } else {
                        MyFieldButton myFieldData = myField.GetComponent<MyFieldButton>();
                        myFieldData.FieldToggle.gameObject.SetActive(false);
                        myFieldData.ValidationFailImage.SetActive(true);
                        failedFields.Add(myField);
                        noErrors = false;
                    }
                }
            }

            selectedIndex++;
            // A 1 s pause follows every response, so three entries take at least 3 s plus request
            // time; because 1 s exceeds the 0.75 s hide delay, every passing entry is hidden
            // before the cleanup below.
            yield return new WaitForSeconds(1f);
        }
        if(noErrors) {
            // Invoke runs the method whose name is in ValidationCallBack after 1 s; the name must
            // match a method on this component, and SelectedFields is left unchanged.
            Invoke(ValidationCallBack, 1);
        } else {
            //regather fields
            foreach(GameObject field in failedFields) {
                // After this removal only passing entries remain; for example A passes, B fails
                // and C passes leaves A and C here.
                SelectedFields.Remove(field);
            }

            foreach(GameObject field in SelectedFields) {
                // The passing entries, already hidden, are destroyed; in the example A and C go
                // and only B stays on screen.
                Destroy(field);
            }
            SelectedFields.Clear();
            // The failed entries become the new selection, so a retry validates exactly those, B
            // in the example.
            SelectedFields = failedFields;


            foreach(GameObject field in SelectedFields) {
                MyFieldButton myFieldData = field.GetComponent<MyFieldButton>();
                myFieldData.FieldToggle.gameObject.SetActive(true);
                // If this fires the toggle's listener, validatingFields is still true, so
                // ToggleSelectedField only mirrors the selection.
                myFieldData.FieldToggle.isOn = true;
                myFieldData.ValidationFailImage.SetActive(false);
            }

            ValidateAllButton.GetComponentInChildren<Text>(true).gameObject.SetActive(true);
            ValidateSalesOrderButton.GetComponentInChildren<Text>(true).gameObject.SetActive(true);
            ValidateButtonGraphic.SetActive(false);
            ValidateSalesOrderGraphic.SetActive(false);
            ValidateAllButton.GetComponent<Button>().interactable = true;
            ValidateSalesOrderButton.GetComponent<Button>().interactable = true;
        }
        // Cleared last, so toggles change the selection again only once the run is over.
        validatingFields = false;
        yield return null;

    }

    /// <summary>
    /// Callback of a scan's validation run: reopens the scanner, as StateManager.Reset does.
    /// </summary>
    public void BackToScanner() {
        ScannerType.EnableScanner();
    }

    /// <summary>
    /// Tears down both list views and their headers, shows the search results again, and lets
    /// SearchByField restore its previous data; it is reached through the back buttons or as a
    /// validation callback.
    /// </summary>
    public void BackToFieldData() {
        RemoveFieldsOnScreen();
        SelectedFields.Clear();
        MultiTicketSelectPanel.SetActive(false);
        SalesOrderTicketSelectPanel.SetActive(false);
        SearchByField.EnhancedScrollerParent.SetActive(true);
        TicketGroupHeader.SetActive(false);
        SalesOrderBackButton.SetActive(false);
        SalesOrderDetailsGroup.SetActive(false);
        SearchByField.BackToPreviousFieldData();
    }

    /// <summary>
    /// Keeps SelectedFields in step with each toggle, and enables both validate buttons only while
    /// at least one entry is selected. During a validation run the selection stays as it is and the
    /// toggle is set back to match it.
    /// </summary>
    void ToggleSelectedField(GameObject myField, Toggle myToggle) {

        if(validatingFields) {
            // Example: unticking during a run fires this with isOn false; the entry is still
            // selected, so isOn is set back to true, which fires once more, finds no change to
            // make and stops.
            myToggle.isOn = SelectedFields.Contains(myField);
            return;
        }

        if(myToggle.isOn) {
            SelectedFields.Add(myField);
        } else {
            SelectedFields.Remove(myField);
        }

        // Zero selected entries disable both validate buttons, and one or more enable both.
        if(SelectedFields.Count > 0) {
            ValidateAllButton.GetComponent<Button>().interactable = true;
            ValidateSalesOrderButton.GetComponent<Button>().interactable = true;
        } else {
            ValidateAllButton.GetComponent<Button>().interactable = false;
            ValidateSalesOrderButton.GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Destroys every entry built by either list view. A fresh list replaces the old one, so later
    /// adds start from empty, and a validation run over the old entries no longer holds the toggles.
    /// </summary>
    public void RemoveFieldsOnScreen() {
        foreach(GameObject field in FieldsOnScreen) {
            Destroy(field);
        }
        FieldsOnScreen = new List<GameObject>();
        validatingFields = false;
    }

    string SterilizeBarcodeVal(string barcodeVal) {
        // Keeps only the text before the first tilde; A1B2~X~Y becomes A1B2, and a value without a
        // tilde is returned unchanged.
        barcodeVal = barcodeVal.Split('~')[0];
        return barcodeVal;
    }

    /// <summary>
    /// Destroys the entry after 0.75 s, while HideButtonObject only deactivates it.
    /// </summary>
    public IEnumerator RemoveButtonObject(GameObject button) {

        yield return new WaitForSeconds(.75f);
        Destroy(button);
    }

    public IEnumerator HideButtonObject(GameObject button) {

        yield return new WaitForSeconds(.75f);
        // Only deactivates the entry; it stays in the lists until a cleanup or
        // RemoveFieldsOnScreen destroys it.
        button.SetActive(false);
    }
}
