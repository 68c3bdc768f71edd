/*
 * Contact form record sent as the JSON body by ContactUsAdd, which returns the record the server
 * sends back, deserialized into this same type.
 */
using System;

namespace CloudServices.Models
{
  public class ContactUs
  {
    public int Id { get; set; }
    public int ContactType { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Company { get; set; }
    public string Country { get; set; }
    public string Email { get; set; }
    public string Message { get; set; }
    public DateTime InsertDate { get; set; }
    public string Language { get; set; }
  }
}
