/*
 * A product with an integer Id, a numeric code and a name.
 */
namespace CloudServices.Models
{
  public class Product
  {
    public int Id { get; set; }
    public int Code { get; set; }
    public string Name { get; set; }
  }
}
