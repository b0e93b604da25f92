/*
 * Fills a scroller cell with one scan record, prefixing both its value and date text with Valid or
 * Invalid from the record's valid flag, and renames the GameObject after the value.
 */
using UnityEngine;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using TMPro;
public class BarcodeCellView : EnhancedScrollerCellView
{
    public TMP_Text ValueText;
    public TMP_Text DateText;
    public void SetData(stat myStat)
    {
    
        gameObject.name = "Barcode - " + myStat.value;
        string validity;

        if (myStat.valid) {
            validity = "Valid";
        }
        else {
            validity = "Invalid";
        }
        ValueText.text = validity + " - " + myStat.value;
        DateText.text = validity + " - " + myStat.date;
    }
}
