/*
 * Serializable holder for a single field ID string.
 */
using UnityEngine;

[System.Serializable]
public class FieldMap
{
    public string FieldID;
}
