using System;
using System.Collections.Generic;
using PriroTia.Client.WebSocket;
using PriroTia.Client.WebSocket.Actions;
using PriroTia.Common;

namespace BepinControl.Server
{
    /// <summary>
    /// An effect handler that holds no game logic at all (Relay mode): it
    /// hands the request to the connected clients for execution.
    /// </summary>
    internal sealed class RelayEffect : EffectBase
    {
        /// <summary>
        /// Kept only for the error log; IDs carries the same value for the framework.
        /// </summary>
        private readonly string _id;
        private readonly Func<EffectRequest, bool> _dispatch;

        public override IReadOnlyList<string> IDs { get; }

        internal RelayEffect(PriroTia.Client.WebSocket.PriroTia priroTia,
            string id, Func<EffectRequest, bool> dispatch) : base(priroTia)
        {
            _id = id;
            _dispatch = dispatch;
            IDs = new[] { id };
        }

        /// <summary>
        /// Success means the request was handed on, not that the effect ran; the clients' verdicts
        /// arrive later.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Dispatch only; nothing waits here for the verdict.
                return _dispatch(request)
                    ? new EffectResponse(EffectStatus.Success)
                    : new EffectResponse(EffectStatus.FailTemporary);
            }
            catch (Exception e)
            {
                Mod.mls.LogError($"PriroTia: dispatching '{_id}' failed: {e.Message}");
                // An exception is treated the same way as a refused dispatch.
                return new EffectResponse(EffectStatus.FailTemporary);
            }
        }
    }

    /// <summary>
    /// Builds one <see cref="RelayEffect"/> per catalogue id, so every id a
    /// viewer could send is present.
    /// </summary>
    internal sealed class RelayEffectLoader : IEffectLoader
    {
        private readonly Func<PriroTia.Client.WebSocket.PriroTia> _client;
        private readonly Func<EffectRequest, bool> _dispatch;

        public IDictionary<string, IEffect> Effects { get; } = new Dictionary<string, IEffect>();

        internal RelayEffectLoader(Func<PriroTia.Client.WebSocket.PriroTia> client,
            Func<EffectRequest, bool> dispatch)
        {
            _client = client;
            _dispatch = dispatch;
        }

        /// <summary>
        /// Rebuilt from scratch each time, so effects removed from the catalogue disappear.
        /// </summary>
        public void Load()
        {
            Effects.Clear();
            // The client is resolved once per load and shared by every effect built in this pass.
            PriroTia.Client.WebSocket.PriroTia cc = _client();
            foreach (string id in ControlClient.Delegate.Keys)
            {
                // "_proxy" ids are not registered.
                if (id.EndsWith("_proxy", StringComparison.Ordinal))
                {
                    continue;
                }

                Effects[id] = new RelayEffect(cc, id, _dispatch);
            }

            Mod.mls.LogInfo($"PriroTia: {Effects.Count} effects registered for relay");
        }

        public void Unload()
        {
            Effects.Clear();
        }
    }
}
