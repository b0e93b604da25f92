/*
 * Copies the five strings of one SalesOrderData into the panel's five TMP_Text labels, one field
 * to each label; Scene.Build assigns the labels, and a null data throws.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Details of one sales order, filled from SalesOrderData.
/// </summary>
public class SalesOrderDetailPanel : MonoBehaviour
{
    public TMP_Text orderNumber;
    public TMP_Text orderName;
    public TMP_Text orderEmail;
    public TMP_Text orderDate;
    public TMP_Text orderTotal;

    public void MapSalesOrderData(SalesOrderData data)
    {
        orderNumber.text = data.ORDERNUMBER;
        orderName.text = data.NAME;
        orderEmail.text = data.EMAIL;
        orderDate.text = data.ORDERDATE;
        orderTotal.text = data.TOTAL;
    }
}
