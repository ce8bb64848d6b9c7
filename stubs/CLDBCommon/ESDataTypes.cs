// Stands in for the maker's CLDBCommon.ESDataTypes: the kinds of value that the database layer
// stores. The project's files name each kind in several ways; names of one kind share its value.
namespace CLDBCommon
{
    public enum ESDataTypes
    {
        STRING = 1, CHAR = 1, ESDataText = 1, ESString = 1, ES_STRING = 1, dtString = 1, dt_Text_Ver3 = 1, esText = 1, esTxt3 = 1,
        INT = 2, ESDataInt = 2, ESInteger = 2, esInt = 2,
        DOUBLE = 3, ESDataDouble = 3, ESNumeric = 3, ES_FLOAT = 3, dtNumeric = 3, dt_Double_Ver3 = 3, esDouble = 3, esNum = 3,
        DATETIME = 4, Date = 4, ESDataDateTime = 4, ES_DATE = 4, ESdsDateTime = 4, dtDateTime = 4, dt_Date_Ver3 = 4, esDate = 4, esDateTime = 4,
    }
}
