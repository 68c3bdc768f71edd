/*
 * Holds binary data as a Base64 string in Data, with a conversion in each direction.
 */
using System;

namespace CloudServices.Models
{
  public class VarBinaryAux
  {
    public int Id { get; set; }

    public string Data { get; set; }

    public byte[] StrToBinary()
    {
      return Convert.FromBase64String(Data);
    }

    /// <summary>
    /// Null or empty input gives an empty string, which StrToBinary turns back into an empty array.
    /// </summary>
    public void BinaryToStr(byte[] bytes)
    {
      if (bytes == null || bytes.Length == 0)
        Data = string.Empty;
      else
        Data = Convert.ToBase64String(bytes, 0, bytes.Length);
    }
  }
}
