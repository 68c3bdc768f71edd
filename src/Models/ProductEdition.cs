/*
 * Product editions with fixed numeric codes: none 0, trial 100.
 */
namespace CloudServices.Models
{
    public enum ProductEdition : int
    {
        peNone = 0,
        peProfessional = 1,
        peTrial = 100,
    }
}
