/*
 * Recipient, subject and body of one mail handed to SendMail.
 */
namespace CloudServices.Models
{
  public class MailRequest
  {
    public string To { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
  }
}
