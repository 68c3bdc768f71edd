/*
 * Holds a code and body text under an Id.
 */
namespace CloudServices.Models
{
  public class WebPart
  {
    public int Id { get; set; }
    public string Code { get; set; }
    public string Body { get; set; }
  }
}
