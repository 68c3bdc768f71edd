/*
 * A row of the alcNewsletterUsers table, listed in the Controller registry.
 */
using System;

namespace CloudServices.Models
{
  public class NewsletterUser
  {
    public int Id { get; set; }
    public string Email { get; set; }
    public string Flags { get; set; }
    public string Country { get; set; }
    public string IPAddress { get; set; }
    public bool IsActive { get; set; }
    public DateTime InsertDate { get; set; }
  }
}
