/*
 * The result type that ActivationService.ActivateProduct casts the SOAP response into.
 */
namespace CloudServices.Models
{
  public class ProductLicenseInfo
  {
    public string ActivationInfo { get; set; }
    public string Signature { get; set; }

    public string UNC { get; set; }
    public string MAC { get; set; }
    public string AuthorizationInfo { get; set; }
  }
}
