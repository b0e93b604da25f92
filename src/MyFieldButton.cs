/*
 * Sets up a scroller cell button for one field value and chooses its click actions from the
 * current SearchByField mode. SetData clears earlier listeners first, so a cell configured again
 * does not keep old actions. It then adds the mode's main action and, while a search is active, a
 * second listener that ends the search.
 */
using UnityEngine;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine.UI;

public class MyFieldButton : EnhancedScrollerCellView
{
    public GameObject ValidationCheckmark;
    public GameObject ValidationFailImage;
    public Toggle FieldToggle;

    public TMP_Text FieldButtonText;

    public void SetData(ScrollerData data)
    {
        gameObject.name = data.Field.value;
        FieldButtonText.text = data.Field.value;
        GetComponent<Button>().onClick.RemoveAllListeners();

        // Search Mode Button Click Actions
        if (SearchByField.Instance.DataMode == SearchByField.DataModes.Fields)
        {
            GetComponent<Button>().onClick.AddListener(() => 
            {
                SearchByField.Instance.GetDataForField(gameObject);
            });

            // Listeners run in the order they were added, so the field's data request is issued
            // before EndSearch runs.
            if (SearchByField.Instance.Searching) 
            {
                GetComponent<Button>().onClick.AddListener(() => 
                {
                    SearchByField.Instance.EndSearch();
                });
            }
        }
        // Validate Mode Button Click Actions
        else
        {
            // User normally finds their way into the Validate screen if valid fields are setup,
            // But we want to prevent scanning if no active barcode fields are setup.

            if (AppManager.Instance.ValidFieldID.Count > 0) {
                GetComponent<Button>().onClick.AddListener(() => 
                {
                    SearchByField.Instance.FetchRelatedTickets(data.FieldID, data.Field);
                });
            }
            else {
                GetComponent<Button>().onClick.AddListener(() => 
                {
                    AppManager.Instance.errorPanel.ThrowNoActiveBarcodeFieldsError();
                });
            }


            if (SearchByField.Instance.Searching) 
            {
                GetComponent<Button>().onClick.AddListener(() => 
                {
                    SearchByField.Instance.EndSearch();
                });
            }
        }
    }
}
