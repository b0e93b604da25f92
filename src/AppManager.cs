/*
 * Applies the theme and field settings from the authenticated scanner data to the UI when this
 * component is enabled, and provides view switching for logout and view reset. OnEnable reads the
 * data Authenticator has already loaded, so the theme is applied only if validation finished
 * first; while that data is null nothing is changed. The static Instance lets other scripts reach
 * the error panel, the active field list and DisableAllViews.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AppManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it points at the most recently awakened instance; ErrorPanel,
    /// InputScanner and MyFieldButton reach this component through it.
    /// </summary>
    public static AppManager Instance { get; private set; }
    /// <summary>
    /// Copied from the scanner data in OnEnable and stays false when that data is null.
    /// </summary>
    public bool salesOrderEnabled { get; private set; }
    private void Awake()
    {
        Instance = this;
    }

    public Authenticator authenticator;
    public Image header;
    public Image footer;
    public Image mainViewSolidBG;

    public GameObject AuthView;
    public GameObject MainView;
    public GameObject[] AllViews;

    public Image[] AllButtons;

    public GameObject FieldTemplate;
    public GameObject TicketDetailsTemplate;

    public SearchByField srcfield;

    public ErrorPanel errorPanel;

    /// <summary>
    /// Ids of fields marked active in the config, appended in OnEnable; MyFieldButton lets
    /// validation clicks through only when the list has at least one entry.
    /// </summary>
    public List<string> ValidFieldID;

    private ScannerData data;

    public void OnEnable()
    {
        data = authenticator.Getdata();

        if (data != null)
        {
            // Update Sales Order Enabled
            salesOrderEnabled = data.salesOrder;

            // Each color string goes through Unity's HTML color parser; a missing or unparseable
            // value falls back to the same fixed RGB color that header, footer and buttons share.
            // The header color also tints the error panel header so popups match.
            if (!ColorUtility.TryParseHtmlString(data.header, out Color headerColor))
            {
                headerColor = new Color(55f / 255f, 67f / 255f, 108f / 255f);
            }
            header.color = headerColor;
            errorPanel.panelHeader.color = headerColor;
            if (!ColorUtility.TryParseHtmlString(data.footer, out Color footerColor))
            {
                footerColor = new Color(55f / 255f, 67f / 255f, 108f / 255f);
            }
            footer.color = footerColor;
            if (!ColorUtility.TryParseHtmlString(data.button, out Color buttonColor))
            {
                buttonColor = new Color(55f / 255f, 67f / 255f, 108f / 255f);
            }

            // A null background leaves the solid background as it was, while a string that fails
            // to parse hides it.
            if (data.background != null)
            {
                if (!ColorUtility.TryParseHtmlString(data.background, out Color backgroundColor))
                {
                    mainViewSolidBG.gameObject.SetActive(false);
                }
                else
                {
                    mainViewSolidBG.color = backgroundColor;
                    mainViewSolidBG.gameObject.SetActive(true);
                }
            }
            foreach (Image im in AllButtons)
            {
                im.color = buttonColor;
            }

            // Passing true includes inactive children, so index 4 counts every Image under the
            // template in hierarchy order; adding or reordering the template's children shifts
            // which Image gets the button color.
            Image[] fieldTemplateColor = FieldTemplate.GetComponentsInChildren<Image>(true);
            fieldTemplateColor[4].color = buttonColor;

            //Assembles a list of fields set to active.
            foreach (FieldsConfig field in data.fields)
            {
                // The active flag is a string, so only the exact text "true" counts; "True" or "1"
                // does not.
                if (field.active == "true")
                {
                    ValidFieldID.Add(field.id);
                }
            }

            // Tints the template itself, changing only Images named SymbolBg anywhere under it,
            // inactive ones included.
            Image[] detailTemplateColor = TicketDetailsTemplate.GetComponentsInChildren<Image>(true);
            foreach (Image im in detailTemplateColor)
            {
                if (im.name == "SymbolBg")
                {
                    im.color = buttonColor;
                }
            }
        }

    }

    /// <summary>
    /// Deleting the stored AppID makes Authenticator.Start find an empty string on the next launch,
    /// fail its six-character check and stay on the auth view.
    /// </summary>
    public void Logout()
    {
        DisableAllViews();
        PlayerPrefs.DeleteKey("AppID");
        AuthView.SetActive(true);
        MainView.SetActive(false);
    }

    /// <summary>
    /// Ends any search in progress before hiding each view in AllViews; views not in that array
    /// keep their state.
    /// </summary>
    public void DisableAllViews()
    {
        srcfield.EndSearch();
        for (int i = 0; i < AllViews.Length; i++)
        {
            AllViews[i].SetActive(false);
        }
    }   
}
