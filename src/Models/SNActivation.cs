/*
 * A row of the alcSNActivations table, recording activation of a serial number on a machine.
 */
using System;

namespace CloudServices.Models
{
  public class SNActivation
  {
    public int Id { get; set; }
    public Guid SerialNumber { get; set; }
    public bool IsTrial { get; set; }
    public bool IsActive { get; set; }
    public string MachineKey { get; set; }
    public DateTime ActivationDate { get; set; }
    public DateTime DeactivationDate { get; set; }
  }
}
