/*
 * Body of login, logout and keep-alive posts; callers fill only SN and UserId.
 */
using System;

namespace CloudServices.Models
{
  public class AppUserLogged
  {
    public int Id { get; set; }
    public Guid SN { get; set; }
    public Guid UserId { get; set; }
    public DateTime LastAccess { get; set; }
  }
}
