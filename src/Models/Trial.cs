/*
 * A row of the alcTrials table, linking a user and product to a trial length.
 */
using System;

namespace CloudServices.Models
{
  public class Trial
  {
    public int Id { get; set; }
    public int UserId { get; set; }
    public Guid SerialNumber { get; set; }
    public int ProductCode { get; set; }
    public int TrialDaysNo { get; set; }
  }
}
