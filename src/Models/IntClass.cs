/*
 * Holds one integer in a class, so holders of the same instance share changes to it.
 */
namespace CloudServices.Models
{
    public class IntClass
    {
        public IntClass(int value) => Value = value;
        public int Value { get; set; }
    }
}
