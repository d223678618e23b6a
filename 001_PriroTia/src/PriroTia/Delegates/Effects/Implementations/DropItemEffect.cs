using ConnectorLib.JSON;
using Photon.Pun;
using System.Reflection;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
	[Effect(
		new[] { "drop_item", "drop_all_items", "drop_all_items_backpack" }
	)]
	public class DropItemEffect : Effect
	{
		public DropItemEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request)
		{
			Character localCharacter = Character.localCharacter;
			if (localCharacter == null || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
				return EffectResponse.Failure(request.ID, StandardErrors.Invalid | StandardErrors.InvokeError);

			CharacterItems characterItems = localCharacter.refs.items;
			if (!characterItems)
				return EffectResponse.Failure(request.ID, StandardErrors.Temporary | StandardErrors.InvokeError | StandardErrors.OperationFailed);

			// Only itemSlots are scanned; the backpack slot is checked separately in the drop-all
			// branch.
			bool hasNoGear = true;
			for (var i = 0; i < localCharacter.player.itemSlots.Length; i++)
			{
				if (!localCharacter.player.itemSlots[i].IsEmpty())
				{
					hasNoGear = false;
					break;
				}
			}

			if (request.code == "drop_item")
			{
				if (hasNoGear)
					return EffectResponse.Failure(request.ID, "Player does not have any items to drop!");
				if (!characterItems.currentSelectedSlot.IsSome)
					return EffectResponse.Failure(request.ID, StandardErrors.Temporary | StandardErrors.InvokeError | StandardErrors.OperationFailed);
				if (localCharacter.player.GetItemSlot(characterItems.currentSelectedSlot.Value) is not ItemSlot itemSlot)
					return EffectResponse.Failure(request.ID, StandardErrors.Temporary | StandardErrors.InvokeError | StandardErrors.OperationFailed);

				// For example, 1.5 units ahead of the character and 1 unit above its position.
				Vector3 spawnPos = localCharacter.transform.position + (localCharacter.transform.forward * 1.5f) + (Vector3.up * 1f);

				// The held copy is removed on every client before the selected slot's item is
				// dropped at spawnPos.
				characterItems.photonView.RPC("DestroyHeldItemRpc", RpcTarget.All);
				characterItems.photonView.RPC("DropItemFromSlotRPC", RpcTarget.All, characterItems.currentSelectedSlot.Value, spawnPos);
			}
			else
			{
				// Every code other than drop_item takes this branch.
				bool dropBackpack = request.code == "drop_all_items_backpack";

				if (dropBackpack && localCharacter.player.backpackSlot.IsEmpty())
					return EffectResponse.Failure(request.ID, "Player does not have a backpack. Use drop all items instead!");
				// In backpack mode, a backpack alone is enough to proceed even when every item
				// slot is empty.
				if (hasNoGear && (!dropBackpack || localCharacter.player.backpackSlot.IsEmpty()))
					return EffectResponse.Failure(request.ID, "Player does not have any items to drop!");

				var charItemsType = typeof(CharacterItems);
				// DropAllItems is looked up by reflection, including non-public members; if it
				// isn't found, the effect reports a temporary failure instead of throwing.
				var dropAllMethod = charItemsType.GetMethod("DropAllItems", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

				if (dropAllMethod != null)
					dropAllMethod.Invoke(characterItems, new object[] { dropBackpack });
				else
					return EffectResponse.Failure(request.ID, StandardErrors.Temporary | StandardErrors.InvokeError | StandardErrors.OperationFailed);
			}

			return EffectResponse.Success(request.ID);
		}
	}
}
