/*
 * Sign-in credentials that UserSave stores and UserLogin checks for a token.
 */
namespace CloudServices.Models
{
  public class User
  {
    public int Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
  }
}
