/*
 * Describes one application signal that DBC signals can be mapped to, by id, name, unit and a
 * numeric type.
 */
using System;

using Quavoria.DsCanDecoderLib.Utils;

namespace Quavoria.DsCanDecoderLib.DecoderSettings
{
    public class AppSignal : BaseTableIdToNameType
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public int Type { get; set; }
        public string Unit { get; set; }
        public AppSignal(int id, string name, string unit)
        {
            Name = name;
            Id = id;
            Unit = unit;
            // This constructor fixes Type at 8; the four-argument one sets it.
            Type = 8;
        }
        public AppSignal(int id, int type, string name, string unit)
        {
            Name = name;
            Id = id;
            Unit = unit;
            Type = type;
        }
    }
}
