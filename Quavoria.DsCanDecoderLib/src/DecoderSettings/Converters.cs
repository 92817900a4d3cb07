/*
 * Shares one AppSignal id-to-name converter; DbcXmlViewModel.ApplicationSignals replaces its
 * lookup table.
 */
using Quavoria.DsCanDecoderLib.Utils;

namespace Quavoria.DsCanDecoderLib.DecoderSettings
{
    public static class Converters
    {
        public static BaseTableIdToNameConverter<AppSignal> AppSignalIdNameConverter = new BaseTableIdToNameConverter<AppSignal>();
    }
}
