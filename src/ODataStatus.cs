/*
 * Refresh status read by Authenticator's polling loop; available true ends the polling and
 * triggers a barcode reload.
 */
using UnityEngine;

[System.Serializable]
public class ODataStatus
{
    public bool available;
}
