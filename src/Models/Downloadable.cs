/*
 * A row of the alcDownloadables table, including the file contents. SourceFileLength is computed
 * from SourceFile.
 */
using System;

namespace CloudServices.Models
{
  public class Downloadable
  {
    public int Id { get; set; }
    public int UserIsCustomer { get; set; }
    public string Code { get; set; }
    public string Product { get; set; }
    public string Lang { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Version { get; set; }
    public DateTime ReleaseDate { get; set; }
    public string Size { get; set; }
    public string SourceFileName { get; set; }
    public byte[] SourceFile { get; set; }
    /// <summary>
    /// A null file counts as 0 bytes instead of throwing.
    /// </summary>
    public int SourceFileLength { get { return SourceFile == null ? 0 : SourceFile.Length; } }
  }
}
