/*
 * Serializable wrapper that JsonUtility fills from the barcode download response in Authenticator.
 */
using UnityEngine;

[System.Serializable]
public class Barcodes
{
    public Code[] codes;
}
