/*
 * Pairs an expression string with an Enum_ExpDataType value naming its type.
 */
namespace GarsaLio.Models
{
    public class ExpType
    {
        public string Exp { get; set; }
        public Enum_ExpDataType Type { get; set; }
    }
}
