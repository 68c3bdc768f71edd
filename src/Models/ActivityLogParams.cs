/*
 * Body of the activity-log post; SessionId carries the per-process WebSrvc session Guid.
 */
using System;

namespace CloudServices.Models
{
  public class ActivityLogParams
  {
    public Guid SessionId { get; set; }
    public string InstallationId { get; set; }
    public string MachineId { get; set; }
    public string Code { get; set; }
  }
}
