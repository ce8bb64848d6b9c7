/*
 * Lists the base data types as named integer codes, running 0 to 7 and then 20 to 24, so the codes
 * are not contiguous.
 */
namespace GarsaLio.Models
{
    /// <summary>
    /// ESType_base 基本数据类型枚举
    /// </summary>
    public enum Enum_baseType
    {
        esTypeNone = 0,
        esTypeNum = 1,
        esTypeString = 2,
        esTypeDate = 3,
        esTypeLogic = 4,
        esTypeVar = 5,
        esTypePic = 6,
        esTypeLink = 7,
        esTypeUrl = 20,
        esTypeFp = 21,
        esType2dBarcode = 22,
        esTypeEncode = 23,
        esTypeSign = 24,
    }
}
