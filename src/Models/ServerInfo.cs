/*
 * Carries a single flag saying whether a server responded.
 */
namespace CloudServices.Models
{
  public class ServerInfo
  {
    public bool IsAlive { get; set; }
  }
}
