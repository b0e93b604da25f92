/*
 * One field's settings from the scanner config; active is a string, and AppManager treats only the
 * exact text true as active.
 */
using UnityEngine;

[System.Serializable]
public class FieldsConfig
{
    public string active;
    public string id;
    public string label;
    public string type; 
}
