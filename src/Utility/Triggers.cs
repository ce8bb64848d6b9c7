/*
 * Holds three public string lists, Rules, Brcodes and AutoIds, each created empty.
 */
using System.Collections.Generic;

namespace GarsaLio.Utility
{
    public class Triggers
    {
        public List<string> Rules = new List<string>();
        public List<string> Brcodes = new List<string>();
        public List<string> AutoIds = new List<string>();
    }
}
