using ConnectorLib.JSON;
using Database;
using KMod;
using Newtonsoft.Json;
using STRINGS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class handles several families of code, split on '_': the first part picks the action
    /// and the second picks "one", "all" or the liquid.
    /// </summary>
    [EffectAttribute("vomit_one", "vomit_all", "pee_one", "pee_all", "mop_all", "flood_.*", "sponge_.*")]
    public class Mess : Effect
    {
        public Mess(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public static CellElementEvent Event = new CellElementEvent("Spawned", "Created by PriroTia", true, true);

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var args = request.code.Split('_');
                if (args.Length < 2) return EffectResponse.Failure(request.ID, StandardErrors.TargetInvalid);

                List<MinionIdentity> dupes = Components.LiveMinionIdentities.Items;
                // Every branch, mopping included, waits until at least one colonist is alive.
                if (Enumerable.Count(dupes) == 0) return EffectResponse.Retry(request.ID);

                if (args[0] == "pee")
                {
                    if (args[1] == "all")
                    {
                        foreach (MinionIdentity dupe in dupes)
                        {
                            var bladder = dupe.GetSMI<BladderMonitor.Instance>();
                            // Colonists without a bladder monitor or a chore provider are skipped
                            // without a word, yet the message and Success are still sent.
                            if (bladder != null && dupe.TryGetComponent(out ChoreProvider choreProvider))
                            {
                                // The bladder is forced into its urgent state first, and a pee
                                // chore is then queued so the colonist acts right away.
                                bladder.GoTo(bladder.sm.urgentwant);
                                choreProvider.AddChore(new PeeChore(dupe.gameObject.GetComponent<StateMachineController>()));
                            }
                        }
                        PriroTiaMod.showMessage("Pee Storm", request.viewer +  " made everyone pee!");
                    }
                    else
                    {
                        MinionIdentity dupe = dupes.GetRandom();
                        var bladder = dupe.GetSMI<BladderMonitor.Instance>();
                        if (bladder != null && dupe.TryGetComponent(out ChoreProvider choreProvider))
                        {
                            bladder.GoTo(bladder.sm.urgentwant);
                            choreProvider.AddChore(new PeeChore(dupe.gameObject.GetComponent<StateMachineController>()));
                        }
                        PriroTiaMod.showMessage("Bladder Failure", request.viewer + " made " + dupe.GetProperName() + " pee", -1, dupe.gameObject.transform);
                    }

                    return EffectResponse.Success(request.ID);
                }

                else if (args[0] == "vomit")
                {
                    if (args[1] == "all")
                    {
                        foreach (MinionIdentity dupe in dupes)
                        {
                            // The bladder monitor is only used here to check the colonist is set
                            // up and to reach its master for the vomit chore; the bladder level is
                            // not touched.
                            var bladder = dupe.GetSMI<BladderMonitor.Instance>();
                            if (bladder != null && dupe.TryGetComponent(out ChoreProvider choreProvider))
                            {
                                // Borrows the game's radiation-vomiting notification text, since
                                // the vomit chore needs a notification.
                                Notification notification = new Notification(DUPLICANTS.STATUSITEMS.RADIATIONVOMITING.NOTIFICATION_NAME, NotificationType.Bad, (List<Notification> notificationList, object data) => DUPLICANTS.STATUSITEMS.RADIATIONVOMITING.NOTIFICATION_TOOLTIP + notificationList.ReduceMessages(false));
                                VomitChore vomitChore = new VomitChore(Db.Get().ChoreTypes.Vomit, bladder.master, Db.Get().DuplicantStatusItems.Vomiting, notification, null);
                                choreProvider.AddChore(vomitChore);
                            }
                        }
                        PriroTiaMod.showMessage("Vomit Storm", request.viewer + " made everyone vomit!");
                    }
                    else
                    {
                        MinionIdentity dupe = dupes.GetRandom();
                        var bladder = dupe.GetSMI<BladderMonitor.Instance>();
                        if (bladder != null && dupe.TryGetComponent(out ChoreProvider choreProvider))
                        {
                            Notification notification = new Notification(DUPLICANTS.STATUSITEMS.RADIATIONVOMITING.NOTIFICATION_NAME, NotificationType.Bad, (List<Notification> notificationList, object data) => DUPLICANTS.STATUSITEMS.RADIATIONVOMITING.NOTIFICATION_TOOLTIP + notificationList.ReduceMessages(false));
                            VomitChore vomitChore = new VomitChore(Db.Get().ChoreTypes.Vomit, bladder.master, Db.Get().DuplicantStatusItems.Vomiting, notification, null);
                            choreProvider.AddChore(vomitChore);
                        }
                        PriroTiaMod.showMessage("Sudden Vomiting", request.viewer + " made " + dupe.GetProperName() + " vomit", -1, dupe.gameObject.transform);
                    }

                    return EffectResponse.Success(request.ID);
                }

                else if (args[0] == "mop")
                {
                    Moppable[] mops = UnityEngine.Object.FindObjectsByType<Moppable>(FindObjectsSortMode.None);
                    // No spills anywhere means there is nothing to mop, so the request is retried.
                    if (mops.Length == 0) return EffectResponse.Retry(request.ID);

                    foreach (Moppable m in mops)
                    {
                        // Calls the private MopTick with a very large amount so each spill clears
                        // in one call.
                        m.CallMethod("MopTick", 100000f);
                    }

                    return EffectResponse.Success(request.ID);
                }

                else if (args[0] == "flood")
                {
                    int cell = PriroTiaMod.getCursorCell();
                    cell = PriroTiaMod.SearchCell(cell, 4, cell => PriroTiaMod.IsEmpty(cell));
                    // Liquid floods the same 2-step area as gas, found from the cursor in the same
                    // way.
                    List<int> cells = PriroTiaMod.FloodCell(cell, 2, cell => PriroTiaMod.IsEmpty(cell));

                    if (cells.Count == 0) return EffectResponse.Retry(request.ID);

                    Element liquid = null;
                    switch (args[1])
                    {
                        case "water":
                            liquid = ElementLoader.FindElementByName("WATER");
                            break;
                        case "magma":
                            liquid = ElementLoader.FindElementByName("MAGMA");
                            break;
                        case "oil":
                            liquid = ElementLoader.FindElementByName("CRUDEOIL");
                            break;
                    }

                    // Any other liquid name leaves liquid null and fails the request.
                    if (liquid == null) return EffectResponse.Failure(request.ID, StandardErrors.INVALID_PARAMETERS);

                    foreach (int c in cells)
                    {
                        SimMessages.ReplaceAndDisplaceElement(c, liquid.id, Event, liquid.defaultValues.mass * 2, liquid.defaultValues.temperature, 255, 0, -1);
                    }

                    PriroTiaMod.showMessage("Flood", request.viewer + " created " + args[1]);

                    return EffectResponse.Success(request.ID);
                }

                else if (args[0] == "sponge")
                {
                    int cell = PriroTiaMod.getCursorCell();
                    // This sponge looks for liquid cells instead of empty ones, and spreads 3
                    // steps through connected liquid only.
                    cell = PriroTiaMod.SearchCell(cell, 4, cell => Grid.IsLiquid(cell));
                    List<int> cells = PriroTiaMod.FloodCell(cell, 3, cell => Grid.IsLiquid(cell));

                    if (cells.Count == 0) return EffectResponse.Retry(request.ID);

                    Element gas = ElementLoader.FindElementByName("OXYGEN");
                    if (gas == null) return EffectResponse.Retry(request.ID);

                    foreach (int c in cells)
                    {
                        // The liquid is removed by putting oxygen in its place, at twice oxygen's
                        // default mass.
                        SimMessages.ReplaceAndDisplaceElement(c, gas.id, Event, gas.defaultValues.mass * 2, gas.defaultValues.temperature, 255, 0, -1);
                    }

                    PriroTiaMod.showMessage("Sponge", request.viewer + " sponged up liquids");

                    return EffectResponse.Success(request.ID);
                }
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"Effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }

            // Reached for a first part that matches none of the branches.
            return EffectResponse.Retry(request.ID);
        }
    }
}
