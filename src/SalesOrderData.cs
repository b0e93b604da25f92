/// <summary>
/// JsonUtility matches JSON keys to these exact field names, as in TicketData.
/// </summary>
[System.Serializable]
public class SalesOrderData
{
    public string ORDERNUMBER;
    public string NAME;
    public string EMAIL;
    public string ORDERDATE;
    public string TOTAL;
}
