/*
 * One field value paired with its index; ScrollerData carries it as a field button's label.
 */
using UnityEngine;

[System.Serializable]
public class Field
{
    public int index;
    public string value;
}
