/*
 * Shows a modal message with a title and body, optionally dismissable through the corner close
 * button and optionally rotated for landscape screens. The close button's listeners are rebuilt on
 * each popup, so actions from an earlier popup don't carry over.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ErrorPanel : MonoBehaviour
{
    [SerializeField] private GameObject messagePanel;
    [SerializeField] private TMP_Text errorPanelTitle;
    [SerializeField] private TMP_Text errorPanelBodyText;
    [SerializeField] private GameObject cornerCloseButton;

    public Image panelHeader;

    public void PopupErrorPanel(string errorTitle, string errorMessage, bool dismissable, string dismissCallBack = null, bool landscape = false) 
    {
        errorPanelTitle.text = errorTitle;
        errorPanelBodyText.text = errorMessage;

        cornerCloseButton.GetComponent<Button>().onClick.RemoveAllListeners();

        RectTransform modalRect = messagePanel.GetComponent<RectTransform>();

        if (landscape) {
            // Minus 90 degrees around Z turns the panel a quarter turn clockwise. The other branch
            // resets it because an earlier landscape popup leaves the rotation set.
            modalRect.rotation = Quaternion.Euler(0, 0, -90);
        }
        else {
            modalRect.rotation = Quaternion.Euler(0, 0, 0);
        }

        if (dismissable) {
            // Dismissing hides this panel. The optional callback is a method name that
            // MonoBehaviour.Invoke calls on AppManager after 0.1 seconds, so it must match a
            // method there exactly.
            cornerCloseButton.GetComponent<Button>().onClick.AddListener(() => 
            {
                gameObject.SetActive(false);
            });
            if (dismissCallBack != null) {
                cornerCloseButton.GetComponent<Button>().onClick.AddListener(() => 
                {
                    AppManager.Instance.Invoke(dismissCallBack,0.1f);
                });
            }
            cornerCloseButton.SetActive(true);
        }
        else {
            cornerCloseButton.SetActive(false); 
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Dismissable popup without a callback, which field buttons raise when ValidFieldID is empty.
    /// </summary>
    public void ThrowNoActiveBarcodeFieldsError(bool landscape = false) 
    {
        string message = "It looks like you have not setup any active barcode validation fields. \n\n " + 
        "Go to https://app.scanner-backend.example to setup.";
        PopupErrorPanel("No Barcode Fields Setup", message, true, landscape: landscape);
    }

}
