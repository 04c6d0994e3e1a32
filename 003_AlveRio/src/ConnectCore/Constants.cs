/*
 * Shared static values: a fixed byte command used for scanning, two folder name constants and the
 * list of known product type names.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace ConnectCore
{
    public static class Constants
    {
        public static byte[] scanCommand = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x20, 0x44, 0x12 };
        public const string MfrFolder = "Renriren";
        public const string AppFolder = "Connect";
        public static List<string> ProductTypesList = new List<string> { "Tetra3", "T4", "Gasman", "Gas-Pro" };
    }
}
