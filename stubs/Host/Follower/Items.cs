/*
 * Stand-in for the FollowerBrain game's items: the item types, the pickups dropped into the world
 * and the player's inventory (Inventory, a global name that the survival game's stand-in shares).
 */
using UnityEngine;

public partial class InventoryItem
{
    public enum ITEM_TYPE { NONE, GOLD_REWARD, WOOD, STONE, BONE, MEAT, BERRY, XP_TRINKET }

    public ITEM_TYPE type;
    public int quantity;

    /// <summary>Drops a pickup of the item into the world at the position.</summary>
    public static PickUp Spawn(ITEM_TYPE type, int quantity, Vector3 position)
    {
        var obj = new GameObject(type.ToString());
        obj.transform.position = position;
        PickUp pickUp = obj.AddComponent<PickUp>();
        pickUp.type = type;
        pickUp.quantity = quantity;
        return pickUp;
    }
}

public partial class PickUp : MonoBehaviour
{
    public InventoryItem.ITEM_TYPE type;
    public int quantity;
    public float Speed;
    public float Angle;

    public void SetInitialSpeedAndDiraction(float speed, float angle) => (Speed, Angle) = (speed, angle);
}

public partial class Inventory
{
    public static readonly List<InventoryItem> items = new();

    public static InventoryItem GetItemByType(InventoryItem.ITEM_TYPE type) => items.Find(i => i.type == type);

    public static void ChangeItemQuantity(InventoryItem.ITEM_TYPE type, int change, int resultOfIndex)
    {
        InventoryItem item = GetItemByType(type);
        if (item == null) items.Add(item = new InventoryItem { type = type });
        item.quantity += change;
    }
}
