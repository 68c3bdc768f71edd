/*
 * Holds the inputs for a product activation. ProductCode is worked out from ProductName on each
 * read.
 */
namespace CloudServices.Models
{
  public class ActivationParams
  {
    public bool IsTrial { get; set; }
    public bool IsAlcActivation { get; set; }
    public string MachineKey { get; set; }
    public string ProductName { get; set; }
    public int ProductCode { get { return GetProductCode(); } }
    public string SerialNumber { get; set; }
    public string DbServerName { get; set; }

    public string Email { get; set; }
    public string Password { get; set; }
    public int TrialDays { get; set; } 

    /// <summary>
    /// Matches ignore case. A null or unrecognised name gives 0, for example "extraxion" gives 101.
    /// </summary>
    private int GetProductCode()
    {
      if (string.Compare(ProductName, "Extraxion", true) == 0)
        return 101;
      else if (string.Compare(ProductName, "QTOBooster", true) == 0)
        return 201;
      else if (string.Compare(ProductName, "Constraxion", true) == 0)
        return 1001;
      else
        return 0;
    }

  }
}
