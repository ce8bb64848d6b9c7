/*
 * Holds one column's key, name, sort order and whether it is shown.
 */
namespace GarsaLio.Models
{
    public class DmCol
    {
        public string ColKey { get; set; }
        public string ColName { get; set; }
        public int Sorting { get; set; }
        public bool ShowCol { get; set; }
    }
}
