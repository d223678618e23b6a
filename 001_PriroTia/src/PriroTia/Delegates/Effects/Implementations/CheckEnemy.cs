/*
 * Logs the active scene's name and the name of every enemy that SpawnRandomEnemy finds and accepts
 * as valid, all at error level, then reports success at once. It changes nothing in the game.
 */
using System.Linq;
using ConnectorLib.JSON;
using UnityEngine.SceneManagement;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("checkenemy")]
public class CheckEnemy : Effect
{
    public CheckEnemy(PriroTiaMod mod, NetworkClient client) : base(mod, client){}
    public override EffectResponse Start(EffectRequest request)
    {
        PriroTiaMod.Instance.Logger.LogError("Current Scene - " + SceneManager.GetActiveScene().name);
        var gameObjects = SpawnRandomEnemy.FindEnemiesInScene().Where(SpawnRandomEnemy.IsValidEnemy).ToList();
        foreach (var enemy in gameObjects)
        {
            PriroTiaMod.Instance.Logger.LogError("Enemy - " + enemy.name);
            
        }

        return EffectResponse.Success(request.ID);
    }
}
