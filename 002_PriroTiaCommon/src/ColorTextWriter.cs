using System;
using System.IO;
using System.Text;

namespace PriroTia.Common
{
    /// <summary>
    /// Forwards all text to an inner writer with the console foreground set to one color, and
    /// restores the previous color after each write.
    /// </summary>
    public class ColorTextWriter(TextWriter inner, ConsoleColor color) : TextWriter
    {
        private readonly object _lock = new();

        public override Encoding Encoding => inner.Encoding;

        public override void Write(char value) => InColor(() => inner.Write(value));

        public override void Write(string value) => InColor(() => inner.Write(value));

        public override void Flush() => inner.Flush();

        /// <summary>
        /// The console color is process-wide, so writes are serialized to keep colors from mixing.
        /// </summary>
        private void InColor(Action write)
        {
            lock (_lock)
            {
                var previous = Console.ForegroundColor;
                Console.ForegroundColor = color;
                try { write(); }
                finally { Console.ForegroundColor = previous; }
            }
        }
    }
}
