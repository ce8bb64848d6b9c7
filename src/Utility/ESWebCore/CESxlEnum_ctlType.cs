/*
 * Cell control-type codes with gaps (no -2, 1, 2, 7 or 8), so casting an arbitrary int can give an
 * unnamed value.
 */
namespace GarsaLio.Utility.ESWebCore
{
    public enum CESxlEnum_ctlType
    {
        eXlHidden = -3,
        eXlReadOnly = -1,
        eXlGeneral = 0,
        eXlDropDown = 3,
        eXlTree = 4,
        eXlListSel = 5,
        eXlDynamic = 6,
        eXlInfoCollection = 9,
        eXlPic = 10,
        eXlLink = 11,
        eXlDate = 12,
        eXlSignature = 13,
        eXlOCR = 14
    }



}
