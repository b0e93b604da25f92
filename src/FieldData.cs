/*
 * Serializable wrapper for an array of Field entries, read from the JSON key data.
 */
using UnityEngine;

[System.Serializable]
public class FieldData
{
    public Field[] data;
}
