/*
 * Holds the serial number and machine key used to deactivate a product.
 */
namespace CloudServices.Models
{
  public class DeactivationParams
  {
    public string SerialNumber { get; set; }
    public string MachineKey { get; set; }
  }
}
