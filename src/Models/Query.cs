namespace CloudServices.Models
{
  /// <summary>
  /// A stored query; api/Query/GetData returns the rows of the table that TableName names.
  /// </summary>
  public class Query
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public string TableName { get; set; }
  }
}
