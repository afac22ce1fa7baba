/*
 * Translates line numbers of processed text back to source lines through a static list shared by
 * every caller and filled by AddMapping.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    class LineNumberMapping
    {
        private static readonly List<LineNumberMapping> mappings = new List<LineNumberMapping>();

        private int _sourceLine;
        private int _processedLine;

        public int SourceLine
        {
            get { return _sourceLine; }
        }

        public int ProcessedLine
        {
            get { return _processedLine; }
        }

        internal static void AddMapping(int source, int processed)
        {
            mappings.Add(new LineNumberMapping {_processedLine = processed, _sourceLine = source});
        }

        internal static int GetSourceLineNumber(int processedLineNum)
        {
            LineNumberMapping currentMapping = null;

            foreach (var item in mappings)
            {
                if (item.ProcessedLine > processedLineNum) break;

                currentMapping = item;
            }

            if (currentMapping == null) return processedLineNum;

            var offset = processedLineNum - currentMapping.ProcessedLine;
            return currentMapping.SourceLine + offset;
        }
    }
}
