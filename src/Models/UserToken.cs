/*
 * Wraps a single token string as a model object.
 */
namespace CloudServices.Models
{
  public class UserToken
  {
    public string Token { get; set; }
  }
}
