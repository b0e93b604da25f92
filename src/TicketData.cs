/// <summary>
/// Serializable record of one ticket, with every detail, including date, price and numbers, held as
/// a string.
/// </summary>
[System.Serializable]
public class TicketData
{
    public string ID;
    public string NAME;
    public string EVENTDATE;
    public string EVENTTIME;
    public string BARCODE;
    public string EVENTNAME;
    public string LOCATION;
    public string PRICE;
    public string TICKETNUMBER;
    public string ORDERNUMBER;
}
