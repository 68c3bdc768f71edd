/*
 * A video's title and URL, identified by an integer Id.
 */
namespace CloudServices.Models
{
  public class Video
  {
    public int Id { get; set; }
    public string Title { get; set; }
    public string Url { get; set; }
  }
}
