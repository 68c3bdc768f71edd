/*
 * A row of the alcOrders table, holding licence, quantity and server details. GetMaxQnt gives the
 * largest relevant quantity.
 */
using System;

namespace CloudServices.Models
{
  public class Order
  {
    public int Id { get; set; }
    public Guid SerialNumber { get; set; } // Serial Number element
    public DateTime Date { get; set; }
    public int UserId { get; set; }
    public double TotalCost { get; set; }

    // Customer Order attributes

    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string InvoiceName { get; set; }
    public OrderType OrderType { get; set; }
    public int ProductCode { get; set; }
    public ProductEdition ProductEdition { get; set; }
    public int ConcurrentUsersNo { get; set; }
    public int MaxInstallations { get; set; }
    public int Quantity2d { get; set; }
    public int QntRebars { get; set; }
    public int QuantityIfc { get; set; }
    public int QuantityModel01 { get; set; }
    public int QuantityModel02 { get; set; }
    public int QuantityModel03 { get; set; }
    public int RentalDaysNo { get; set; }
    public string LicenseCode { get; set; }

    public string ServerName { get; set; }
    public string ServerIP { get; set; }
    public string ServerMacAddress { get; set; }
    public string ServerUNCPath { get; set; }

    public DateTime ExpirationDate { get; set; }
    public int LegacyId { get; set; }

    /// <summary>
    /// The Model quantities take precedence, and the 2d, rebar and IFC quantities are used only
    /// when no Model quantity is positive. Models 0,0,0 with 3,5,1 gives 5, while Models 2,0,7
    /// gives 7. If every quantity is zero or negative, the result is the largest of the second
    /// group.
    /// </summary>
    public int GetMaxQnt()
    {
      int v = Math.Max(Math.Max(QuantityModel01, QuantityModel02), QuantityModel03);
      return v > 0 ? v : Math.Max(Math.Max(Quantity2d, QntRebars), QuantityIfc);
    }
  }
}
