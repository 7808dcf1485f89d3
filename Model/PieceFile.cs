/*
 * Pairs an integer Index with a FileName.
 */
using System;

namespace Model
{
    public class PieceFile
    {
        public int Index { get; set; }
        public string FileName { get; set; }
    }
}
