using PriroTia.Harmony;
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("color_blue", "color_green", "color_red", "color_purple", "color_yellow", "color_orange", "color_gear", "color_time", "color_dead", "color_four")]
    public class ForceColor : Effect
    {
        public ForceColor(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Only one next-room override can be pending. A queued room or colour makes this
                // retry until both are empty again.
                if (Harmony.Patches.roomover != "" || Harmony.Patches.roomcolor != "")
                {
                    return EffectResponse.Retry(request.ID);
                }

                // The colour is the part after the underscore, e.g. "color_gear" gives "gear".
                Harmony.Patches.roomcolor = request.code.Split('_')[1];
                Harmony.Patches.ShowMsg(request.viewer, "{viewer} made the next room " + Harmony.Patches.roomcolor);


            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);
        }
    }
}
