/*
 * Reads barcodes typed or sent into a TMP input field, waits for the text to stop changing, then
 * checks it against the backend's barcode list. Every text change calls ValueChangeCheck, which
 * starts ValidateBarcode only while no check is pending; the validating flag is the shared state
 * that blocks overlapping checks. A stable value goes to ProcessBarcodeRequest, which refreshes
 * the barcodes through Authenticator, then either opens the order info for a valid code or tracks
 * the scan and shows the invalid view. Update refocuses the field on any frame it is not focused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;

public class InputScanner : MonoBehaviour
{
    public TMP_Text PlaceHolder;
    public TMP_InputField input;
    public Authenticator auth;
    public GameObject LoadingView;
    public GameObject ValidBarcodeView;
    public GameObject InvalidBarcodeView;
    public GameObject ScannerView;
    public OrderInfo OrderInfo;
    public GameObject MainView;
    public AudioSource ScanSound;
    public TMP_Text ValidBarcode;
    public TMP_Text InvalidBarcode;
    private string value;
    private string barcode;

    /// <summary>
    /// Set at the start of ValidateBarcode and cleared only by OnEnable or by the still-typing
    /// branch. After a stable value is processed, no new check starts until the component is
    /// enabled again.
    /// </summary>
    private bool validating;

    public void Start()
    {
        PlaceHolder.text = "Waiting for input...";
        input.Select();
        input.ActivateInputField();
        // The listener ignores the new value, and ValueChangeCheck rereads input.text itself.
        input.onValueChanged.AddListener(delegate (string val) 
        {
            ValueChangeCheck();
        });
    }

    public void OnEnable()
    {
        PlaceHolder.text = "Waiting for input...";
        input.Select();
        input.ActivateInputField();
        validating = false;
        value = "";
        input.text = "";
    }

    private void Update()
    {
        // When focus is lost the field is reselected in the same frame, so the click hint shows
        // only until focus returns.
        if (!input.isFocused)
        {
            PlaceHolder.text = "Click me to wait for input";
            input.Select();
            input.ActivateInputField();
        }
        else
        {
            PlaceHolder.text = "Waiting for input...";
        }
    }

    public void ValueChangeCheck()
    { 
        // An empty field, such as the one OnEnable clears, never starts a check.
        if (input.text.Length >= 1)
        {
            if (!validating)
            {
                value = input.text;
                StartCoroutine(ValidateBarcode());
            }
        }
    }

    public IEnumerator ValidateBarcode()
    {
        validating = true;
        yield return new WaitForSeconds(1f);
        // The stability test compares lengths only. If the text grew or shrank during the
        // one-second wait, the scan counts as incomplete; a 12-character code fully entered before
        // the wait ends passes with length 12 on both sides.
        if (input.text.Length == value.Length)
        {
            barcode = input.text;
            LoadingView.SetActive(true);
            StartCoroutine(ProcessBarcodeRequest());
        }
        else
        {
            // Still typing: wait again, then restart with the latest text through the keystroke
            // check, so a cleared field waits for the next keystroke instead.
            yield return new WaitForSeconds(1f);
            validating = false;
            value = input.text;
            ValueChangeCheck();
        }
    }

    private IEnumerator ProcessBarcodeRequest()
    {
        // Yielding the download first means the code is checked against a freshly fetched list.
        yield return auth.DownloadBarcodesData();
        if (auth.ValidCode(barcode))
        {
            LoadingView.SetActive(false);
            ScannerView.SetActive(false);
            MainView.SetActive(true);
            ScanSound.Play();
            // The listed views are hidden before OrderInfo is activated, so DisableAllViews cannot
            // hide the order info opened next.
            AppManager.Instance.DisableAllViews();
            OrderInfo.gameObject.SetActive(true);
            OrderInfo.FetchBarcodeOrderInfoAndValidate(barcode);
        }
        else
        {
            // Invalid scans are reported to the backend, and the report finishes before the result
            // is shown.
            yield return auth.Track(barcode);
            LoadingView.SetActive(false);
            ScannerView.SetActive(false);
            InvalidBarcodeView.SetActive(true);
            InvalidBarcode.text = barcode;
        }
    }

    private IEnumerator ProcessNewData()
    {
        if (auth.ValidCode(barcode))
        {
            ValidBarcodeView.SetActive(true);
            ValidBarcode.text = barcode;
        }
        else
        {
            InvalidBarcodeView.SetActive(true);
            InvalidBarcode.text = barcode;
        }
        LoadingView.SetActive(false);
        ScannerView.SetActive(false);
        yield return null;
    }
}
