/*
 * Reads barcodes from the Vuforia camera and acts on them. Update first registers the RGB888 frame
 * format, and then decodes each camera frame with ZXing. The first result stops decoding and goes
 * to ScanFound, which needs at least one active barcode field. ProcessBarcodeRequest then
 * refreshes the barcode data through auth and either opens the order view for a valid code or
 * tracks it and shows the invalid view.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Vuforia;
using ZXing;

public class scanner : MonoBehaviour
{
    public Authenticator auth;
    public TMP_Text InvalidBarcode;
    public TMP_Text ValidBarcode;
    public TMP_Text BarcodeScanned;
    public AudioSource ScanSound;
    public GameObject ValidBarcodeView;
    public GameObject InvalidBarcodeView;
    public GameObject ScannerView;
    public GameObject ScannerChildView;
    public string DOMAIN = "https://api.ticketscan.example";
    public OrderInfo fromScanner;
    public GameObject OrdersView;
    public GameObject MainView;
    [SerializeField]
    private string simbarcode = "";

    private string barcode;
    private BarcodeReader barCodeReader;
    /// <summary>
    /// Latch that lets only the first decoded result through. OnEnable resets it.
    /// </summary>
    private bool scanFoundLastUpdate;
    /// <summary>
    /// Cleared on disable, so the frame format is registered again the next time the scanner is
    /// enabled.
    /// </summary>
    private bool RegisteredFormat = false;

    void Start ()
    {
        barCodeReader = new BarcodeReader();
    }

    private void OnDisable()
    {
        RegisteredFormat = false;
    }

    private void OnEnable()
    {
        scanFoundLastUpdate = false;
        ScannerChildView.SetActive(true);
        StartCoroutine(InitializeCamera());
    }

    /// <summary>
    /// Lets a scan be tested in the editor without a camera, using the serialized simbarcode.
    /// </summary>
    [ContextMenu("SimulateBarCodeScan")]
    void SimulateBarCodeScan()
    {
        if (simbarcode != null && simbarcode != "")
        {
            ScanFound(simbarcode);
        }
    }
    private void ScanFound(string val)
    {
        if (AppManager.Instance.ValidFieldID.Count > 0)
        {
            barcode = val;
            ScannerChildView.SetActive(false);
            StartCoroutine(ProcessBarcodeRequest());
        }
        else
            AppManager.Instance.errorPanel.ThrowNoActiveBarcodeFieldsError(true);
    }

    private IEnumerator ProcessBarcodeRequest()
    {
        // Waits for auth to finish downloading barcode data so the validity check uses fresh data.
        yield return auth.DownloadBarcodesData();

        if (auth.ValidCode(barcode))
        {
            ScannerView.SetActive(false);
            MainView.SetActive(true);
            ScanSound.Play();
            AppManager.Instance.DisableAllViews();
            OrdersView.SetActive(true);
            fromScanner.FetchBarcodeOrderInfo(barcode);
        }
        else
        {

            // The invalid barcode is tracked before the invalid view appears.
            yield return auth.Track(barcode);
            ScannerView.SetActive(false);
            InvalidBarcodeView.SetActive(true);
            // Only the text before the first '~' is shown, so "ABC123~7" shows "ABC123", and a
            // code with no '~' shows whole.
            string[] getbarcodeOnly = barcode.Split(new char[] { '~' });

            InvalidBarcode.text = getbarcodeOnly[0];
           
        }
    }

    private IEnumerator InitializeCamera()
    {
        // After a one-second wait it asks for continuous autofocus, and falls back to normal focus
        // if the camera refuses.
        yield return new WaitForSeconds(1);
        if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
        {
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
        }
    }

    private void Update()
    {
        if (RegisteredFormat)
        {
            try
            {
                Image image = CameraDevice.Instance.GetCameraImage(PIXEL_FORMAT.RGB888);
                if (image == null)
                {
                    BarcodeScanned.text = "No camera found";
                    return;
                }
                else
                {
                    Result result = barCodeReader.Decode(image.Pixels, image.BufferWidth, image.BufferHeight, RGBLuminanceSource.BitmapFormat.RGB24);
                    if (result != null)
                    {
                        if (!scanFoundLastUpdate)
                        {
                            scanFoundLastUpdate = true;
                            // Clearing the flag stops decoding, and later frames go back to
                            // registering the frame format.
                            RegisteredFormat = false;
                            BarcodeScanned.text = result.Text;
                            ScanFound(result.Text);
                        }
                    }
                    else
                    {
                        BarcodeScanned.text = "Searching...";
                    }
                }
            }
            catch (System.Exception)
            {
                BarcodeScanned.text = "Loading please wait..";
            }
        }
        else
        {
            // The format is unregistered before it is registered again, and the flag is set only
            // when that succeeds, so a failure is retried every frame.
            CameraDevice.Instance.SetFrameFormat(PIXEL_FORMAT.RGB888, false);

            if (CameraDevice.Instance.SetFrameFormat(PIXEL_FORMAT.RGB888, true))
            {
                RegisteredFormat = true;
            }
            BarcodeScanned.text = "Loading please wait...";
        }
    }
}
