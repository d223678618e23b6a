using ConnectorLib.JSON;
using PriroTia.Network;
using Mimic;
using Mimic.Actors;
using System;
using System.Linq;
using System.Reflection;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute(new string[] { "spawnMonster", "spawnMonster_.*" })]
    public class SpawnMonster : Effect
    {
        public SpawnMonster(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        // Codes ending in a number spawn that monster. Otherwise a random ID is picked here and
        // passed along, so the host spawns this same monster instead of choosing its own.
        public override EffectResponse Start(EffectRequest request)
        {
            string effectCode = request.code ?? "spawnMonster";
            int? monsterId = ExtractMonsterIdFromEffectCode(effectCode);
            
            // If monster ID is not extractable (base "spawnMonster" effect), select randomly
            if (!monsterId.HasValue)
            {
                // Select random monster client-side
                int? randomMonsterId = SelectRandomMonster();
                if (!randomMonsterId.HasValue)
                {
                    // Reached when the monster table is missing, empty or unreadable.
                    return EffectResponse.Failure(request.ID); // No monsters available
                }
                
                // Launch client-server pattern with monster ID so host uses the same monster
                return ClientHostCommunication.HandleClientHostSpawnRequest(request, effectCode, 
                    (req) => EffectExecutor.ExecuteSpawnMonster(req, Mod.Logger, randomMonsterId.Value), null, randomMonsterId);
            }
            else
            {
                // Specific monster ID - use provided value
                return ClientHostCommunication.HandleClientHostSpawnRequest(request, effectCode, 
                    (req) => EffectExecutor.ExecuteSpawnMonster(req, Mod.Logger, monsterId.Value), null, monsterId);
            }
        }
        
        // Parses the segment after the last underscore. "spawnMonster_1001" gives 1001,
        // "spawnMonster_x_5" gives 5, and "spawnMonster_-3" gives -3, since TryParse accepts a
        // sign. "spawnMonster_abc" and "spawnMonster_" give null, which means a random pick.
        private int? ExtractMonsterIdFromEffectCode(string effectCode)
        {
            if (string.IsNullOrEmpty(effectCode))
                return null;
                
            // If effect code is just "spawnMonster", no specific monster ID - return null for random selection
            if (effectCode == "spawnMonster")
                return null;
                
            // Expected format: spawnMonster_1001
            string[] parts = effectCode.Split('_');
            // A code with no underscore has no ID.
            if (parts.Length < 2)
                return null;
                
            // Try to parse the last part as an integer (monster ID)
            if (int.TryParse(parts[parts.Length - 1], out int monsterId))
            {
                return monsterId;
            }
            
            return null;
        }
        
        // Reads MonsterInfoDict keys through reflection. Any missing step or exception returns
        // null, which Start reports as Failure.
        private int? SelectRandomMonster()
        {
            try
            {
                // Get list of all monster IDs from MonsterInfoDict
                object dataman = GameHelpers.GetDataManager();
                if (dataman == null) return null;
                    
                PropertyInfo excelDataManagerProp = dataman.GetType().GetProperty("ExcelDataManager", BindingFlags.Public | BindingFlags.Instance);
                if (excelDataManagerProp == null) return null;
                    
                object excelDataManager = excelDataManagerProp.GetValue(dataman);
                if (excelDataManager == null) return null;
                    
                PropertyInfo monsterInfoDictProp = excelDataManager.GetType().GetProperty("MonsterInfoDict", BindingFlags.Public | BindingFlags.Instance);
                if (monsterInfoDictProp == null) return null;
                    
                object monsterInfoDict = monsterInfoDictProp.GetValue(excelDataManager);
                if (monsterInfoDict == null) return null;
                    
                PropertyInfo keysProp = monsterInfoDict.GetType().GetProperty("Keys", BindingFlags.Public | BindingFlags.Instance);
                if (keysProp == null) return null;
                    
                object keys = keysProp.GetValue(monsterInfoDict);
                if (keys == null) return null;
                    
                // Convert keys to list/array for indexing
                MethodInfo toListMethod = typeof(System.Linq.Enumerable).GetMethod("ToList", BindingFlags.Public | BindingFlags.Static);
                if (toListMethod == null) return null;
                    
                // Assumes the keys are ints. If not, Invoke throws and the catch returns null.
                object keyList = toListMethod.MakeGenericMethod(typeof(int)).Invoke(null, new object[] { keys });
                if (keyList == null) return null;
                    
                PropertyInfo countProp = keyList.GetType().GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
                if (countProp == null) return null;
                    
                int count = (int)countProp.GetValue(keyList);
                // An empty table gives null rather than an out-of-range index.
                if (count == 0) return null;
                    
                MethodInfo getItemMethod = keyList.GetType().GetMethod("get_Item", BindingFlags.Public | BindingFlags.Instance);
                if (getItemMethod == null) return null;
                    
                // The upper bound is excluded, so with 3 keys the index is 0, 1 or 2. The order is
                // the dictionary's enumeration order.
                int randomIndex = UnityEngine.Random.Range(0, count);
                return (int)getItemMethod.Invoke(keyList, new object[] { randomIndex });
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
