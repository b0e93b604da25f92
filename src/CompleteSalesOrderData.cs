/*
 * Pairs one sales order with the array of its tickets.
 */
using UnityEngine;

public class CompleteSalesOrderData
{
    public SalesOrderData order;
    public TicketData[] tickets;
}
