/*
 * Data for one field button cell: the field ID passed to FetchRelatedTickets, and the Field whose
 * value becomes the label and object name.
 */
using UnityEngine;

public class ScrollerData
{
    public string FieldID;
    public Field Field;
}
