/*
 * Order kinds with fixed numeric codes starting at 101; zero means none.
 */
namespace CloudServices.Models
{
    public enum OrderType : int
    {
        otNoValue = 0,
        otStandalone = 101,
        otConcurrent = 102,
        otRentStandalone = 103,
    }
}
