/*
 * Shows one ticket's details in a field-button cell by copying each TicketData string into its
 * matching text element; this SetData overload takes TicketData and adds no click listeners.
 */
using UnityEngine;
using TMPro;

public class MyTicketButton : MyFieldButton
{
    public TMP_Text ticketName;
    public TMP_Text eventDate;
    public TMP_Text eventTime;
    public TMP_Text eventName;
    public TMP_Text eventLocation;
    public TMP_Text ticketPrice;
    public TMP_Text ticketNumber;

    public void SetData(TicketData data)
    {
        ticketName.text = data.NAME;
        eventDate.text = data.EVENTDATE;
        eventTime.text = data.EVENTTIME;
        eventName.text = data.EVENTNAME;
        eventLocation.text = data.LOCATION;
        ticketNumber.text = data.TICKETNUMBER;
        ticketPrice.text = data.PRICE;
    }
}
