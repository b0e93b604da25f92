using UnityEngine;

/// <summary>
/// App settings returned when the app ID is validated; the colours are HTML colour strings and
/// fields lists the barcode fields.
/// </summary>
[System.Serializable]
public class ScannerData
{
    public bool salesOrder;
    public string header;
    public string footer;
    public string button;
    public string background;
    public FieldsConfig[] fields;
}
