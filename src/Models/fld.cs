/*
 * Holds a single field's CSS class name and nothing else.
 */
namespace GarsaLio.Models
{
    public class fld
    {
        public string cssName;
    }
}
