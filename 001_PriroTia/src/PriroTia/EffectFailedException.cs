/*
 * Defines an exception whose message is the reason string handed to its constructor.
 */
using System;

namespace PriroTia
{
    public class EffectFailedException : Exception
    {
        public EffectFailedException(string reason) : base(reason) { }
    }
}
