using PriroTia.Harmony;
using ConnectorLib.JSON;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("draft_Parlor", "draft_Billiard-Room", "draft_Storeroom", "draft_Kitchen", "draft_Darkroom", "draft_Gymnasium", "draft_Furnace", "draft_Chapel", "draft_Observatory", "draft_Casino", "draft_Lost-and-Found", "draft_Gallery", "draft_Chamber-of-Mirrors", "draft_Cloister", "draft_Courtyard", "draft_Aquarium", "draft_Greenhouse")]
    public class ForceDraft : Effect
    {
        public ForceDraft(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Retried while any room or colour override is pending, so at most one is queued.
                if (Harmony.Patches.roomover!= "" || Harmony.Patches.roomcolor != "")
                {
                    return EffectResponse.Retry(request.ID);
                }
                // The part after the underscore has hyphens turned back into spaces and " and "
                // into " & ", e.g. "draft_Lost-and-Found" gives "Lost & Found".
                string value = request.code.Split('_')[1];
                value = value.Replace("-", " ");
                value = value.Replace(" and ", " & ");
                Harmony.Patches.roomover = value;
                Harmony.Patches.ShowMsg(request.viewer, "{viewer} made the next room " + Harmony.Patches.roomover);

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
