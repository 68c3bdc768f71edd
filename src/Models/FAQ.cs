/*
 * A question and its answer, keyed by Id for saving.
 */
namespace CloudServices.Models
{
  public class FAQ
  {
    public int Id { get; set; }
    public string Question { get; set; }
    public string Answer { get; set; }
  }
}
