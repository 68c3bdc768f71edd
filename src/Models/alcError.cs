/*
 * Error read from 4xx bodies or built for status 0 and 5xx; a non-empty BusinessMessageCode marks
 * a business error.
 */
using System.Data.Common;

namespace CloudServices.Models
{
  public class alcError
  {
    public int StatusCode { get; set; }
    public string BusinessMessageCode { get; set; }
    public string Message { get; set; }

    public bool IsBusinessException => !string.IsNullOrEmpty(BusinessMessageCode);
  }
}
