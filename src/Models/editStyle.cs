/*
 * Numbered edit styles: the hidden and non-editable members are negative (-2 is unused), and
 * editor kinds run 0 to 9.
 */
namespace GarsaLio.Models
{
    public enum editStyle
    {
        DisplayNone = -5,
        VisibitiHidden = -4,
        hiddenV = -3,
        cantEdit = -1, textbox = 0, dropdown = 1, tree = 2, list = 3, dynamic = 4, k2dBarcodeUseTypeEncode = 5, k2dBarcodeUseTypeDecode = 6, sign = 7, infoCollection = 8, formControl = 9
    }
}
