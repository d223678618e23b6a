/*
 * Stand-in for the casino game's items and spawn catalog: the SpawnableSettings asset (loaded from
 * Resources) lists SpawnableSO rows, each naming a prefab; an Item can be held (NetworkHolder) and
 * destroyed; the item kinds are plain subclasses. Machines in the scene hold some prefabs.
 */
using Mirror;
using UnityEngine;

public partial class SpawnableSO : ScriptableObject
{
    public int spawnableID;
    public string spawnableName;
    public GameObject prefab;
}

public partial class SpawnableSettings : ScriptableObject
{
    public List<SpawnableSO> spawnables = new();
}

/// <summary>An item a player can pick up (a networked object in the casino game).</summary>
public partial class Item
{
    public GameObject NetworkHolder;

    public void DestroyItem() => Destroy(gameObject);
}

public partial class Bat : Item { }
public partial class Drink : Item { }
public partial class Microphone : Item { }
public partial class ImmunityCross : Item { }
public partial class Coordinator : Item { }
public partial class GoldenChip : Item { }
public partial class DevilsReel : Item { }
public partial class AngelsReel : Item { }
public partial class TimeMachine : Item { }
public partial class Taser : Item { }
public partial class QuotaGun : Item { }
public partial class MysteryBox : Item { }
public partial class Upgrade : Item { }
public partial class VoiceManipulatorItem : Item { }
public partial class GachaSphere : Item { }
public partial class Plush : Item { }
public partial class SleddingFrog : Plush { }
public partial class Basketball : Item { }
public partial class Bongo : Item { }
public partial class Dice : Item { }
public partial class ChessPiece : Item { }
public partial class DebtBag : Item { }

public partial class BasketballScoreboard : MonoBehaviour
{
    internal Basketball basketballPrefab;
}

public partial class DebtBagMachine : MonoBehaviour
{
    internal DebtBag debtBagPrefab;
}
