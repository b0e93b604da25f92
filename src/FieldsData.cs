/*
 * Serializable wrapper for a plain array of strings, read from the JSON key fields.
 */
using UnityEngine;

[System.Serializable]
public class FieldsData
{
    public string[] fields;
}
