/*
 * Holds one barcode string, which Authenticator.ValidCode compares exactly with scans.
 */
using UnityEngine;

[System.Serializable]
public class Code
{
    public string code;
}
