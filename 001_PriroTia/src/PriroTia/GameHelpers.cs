using Mimic.Actors;
using ReluNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace PriroTia
{
    public static class GameHelpers
    {
        // 観客リクエストの周辺から rollback に渡したいプレイヤー解決情報。
        // 各 handler は request 自体を見る前提が多いので、狭い範囲でも確実に
        // 当事者を渡せるようにメインスレッド実行中の一時コンテキストを持つ。
        [ThreadStatic]
        private static int? _currentForwardedRequesterActorId;

        [ThreadStatic]
        private static string? _currentForwardedRequesterVoiceUid;

        private static FieldInfo? _pdataField;
        private static PropertyInfo? _clientModeProperty;
        private static PropertyInfo? _navmanProperty;

        /// <summary>
        /// Member lookups are resolved once per AppDomain. If a name is missing, the field stays
        /// null and every dependent getter returns null, false or the input unchanged instead of
        /// throwing.
        /// </summary>
        static GameHelpers()
        {
            Type hubType = typeof(Hub);
            _pdataField = hubType.GetField(
                "pdata",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (_pdataField != null)
            {
                // ClientMode is read from the runtime type of the pdata field as it is declared. A
                // subclass stored in the field that adds its own ClientMode is not seen.
                _clientModeProperty = _pdataField.FieldType.GetProperty(
                    "ClientMode",
                    BindingFlags.Public | BindingFlags.Instance
                );
            }
            
            _navmanProperty = hubType.GetProperty(
                "navman",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
        }

        // Hubインスタンスを取得
        public static Hub? GetHub()
        {
            return Hub.s;
        }

        // NetworkManagerV2を取得
        public static NetworkManagerV2? GetNetworkManager()
        {
            Hub hub = GetHub();
            if (hub == null) return null;
            
            PropertyInfo netmanProperty = typeof(Hub).GetProperty(
                "netman2",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (netmanProperty == null) return null;
            
            return netmanProperty.GetValue(hub) as NetworkManagerV2;
        }


        // pdataからLocalPlayerを取得 (ローカルプレイヤー - リモートプレイヤー含む)
        private static object? GetPData()
        {
            Hub hub = GetHub();
            if (hub == null || _pdataField == null) return null;
            return _pdataField.GetValue(hub);
        }

        // ClientModeがHostかどうかを判定
        public static bool IsHost()
        {
            object? pdata = GetPData();
            if (pdata == null || _clientModeProperty == null) return false;
            
            object? clientModeValue = _clientModeProperty.GetValue(pdata);
            if (clientModeValue == null) return false;
            
            // Comparing with Equals against the boxed enum value works only when the property
            // returns that exact enum type. A mode reported as an int compares unequal, and the
            // player is treated as not being the host.
            return clientModeValue.Equals(ReluNetwork.ConstEnum.NetworkClientMode.H);
        }

        // ローカルプレイヤー(ProtoActor)を取得
        public static Mimic.Actors.ProtoActor? GetLocalPlayer()
        {
            object? pdata = GetPData();
            if (pdata == null) return null;
            
            Type pdataType = pdata.GetType();
            object? gameMain = null;
            
            // GameMainを取得
            PropertyInfo mainProperty = pdataType.GetProperty(
                "main",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
            );
            if (mainProperty != null)
            {
                gameMain = mainProperty.GetValue(pdata);
            }
            else
            {
                FieldInfo mainField = pdataType.GetField(
                    "main",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                );
                if (mainField != null)
                {
                    gameMain = mainField.GetValue(pdata);
                }
            }
            
            if (gameMain == null) return null;
            
            // GetMyAvatarメソッドを呼び出し
            MethodInfo getMyAvatarMethod = gameMain.GetType().GetMethod(
                "GetMyAvatar",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (getMyAvatarMethod == null) return null;
            
            return getMyAvatarMethod.Invoke(gameMain, null) as Mimic.Actors.ProtoActor;
        }

        // すべてのプレイヤーを取得
        public static List<Mimic.Actors.ProtoActor> GetAllPlayers()
        {
            object? pdata = GetPData();
            if (pdata == null) return new List<Mimic.Actors.ProtoActor>();
            
            Type pdataType = pdata.GetType();
            object? gameMain = null;
            
            // GameMainを取得
            PropertyInfo mainProperty = pdataType.GetProperty(
                "main",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
            );
            if (mainProperty != null)
            {
                gameMain = mainProperty.GetValue(pdata);
            }
            else
            {
                FieldInfo mainField = pdataType.GetField(
                    "main",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                );
                if (mainField != null)
                {
                    gameMain = mainField.GetValue(pdata);
                }
            }
            
            if (gameMain == null) return new List<Mimic.Actors.ProtoActor>();
            
            // GetAllPlayersメソッドを呼び出し
            MethodInfo getAllPlayersMethod = gameMain.GetType().GetMethod(
                "GetAllPlayers",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (getAllPlayersMethod == null) return new List<Mimic.Actors.ProtoActor>();
            
            // The "as" cast demands exactly List<ProtoActor>. Any other collection type returned
            // by GetAllPlayers yields an empty list, not an exception.
            List<Mimic.Actors.ProtoActor>? players = getAllPlayersMethod.Invoke(gameMain, null) as List<Mimic.Actors.ProtoActor>;
            return players ?? new List<Mimic.Actors.ProtoActor>();
        }

        // 生存しているプレイヤーを取得
        public static List<Mimic.Actors.ProtoActor> GetAlivePlayers()
        {
            List<Mimic.Actors.ProtoActor> allPlayers = GetAllPlayers();
            // Null entries are dropped here, so callers such as GetRandomAlivePlayer can index the
            // result without null checks.
            return allPlayers.Where(p => p != null && !p.dead).ToList();
        }

        // ランダムに生存プレイヤーを取得
        public static Mimic.Actors.ProtoActor? GetRandomAlivePlayer()
        {
            List<Mimic.Actors.ProtoActor> alivePlayers = GetAlivePlayers();
            if (alivePlayers.Count == 0) return null;
            
            // The int overload of UnityEngine.Random.Range excludes the upper bound, so with Count
            // = 3 the index is 0, 1 or 2.
            int randomIndex = UnityEngine.Random.Range(0, alivePlayers.Count);
            return alivePlayers[randomIndex];
        }

        // 現在のルーム(IVroom)を取得（メンテナンスルーム）
        public static IVroom? GetMaintenanceRoom()
        {
            // Room data is read only when this client is the host; every non-host call returns
            // null without touching the room manager.
            if (!IsHost()) return null; // ホストでない場合はnullを返す
            
            object? vroomManager = GetVRoomManager();
            if (vroomManager == null) return null;
            
            // Host0UIDを取得（メンテナンスルーム）
            MethodInfo getHost0UIDMethod = vroomManager.GetType().GetMethod(
                "GetMaintenenceRoomUID",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (getHost0UIDMethod == null) return null;
            
            object? maintenanceRoomUID = getHost0UIDMethod.Invoke(vroomManager, null);
            // The unboxing cast assumes the UID is a long; any other boxed type throws
            // InvalidCastException. A UID of 0 is treated as "no maintenance room".
            if (maintenanceRoomUID == null || (long)maintenanceRoomUID == 0) return null;
            
            // _vroomsディクショナリから取得
            FieldInfo vroomsField = vroomManager.GetType().GetField(
                "_vrooms",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (vroomsField == null) return null;
            
            System.Collections.IDictionary? vrooms = vroomsField.GetValue(vroomManager) as System.Collections.IDictionary;
            if (vrooms == null) return null;
            
            // IDictionary.Contains compares keys by their own equality, so the boxed long must
            // match the key type the dictionary uses. An int-keyed dictionary never matches.
            if (vrooms.Contains(maintenanceRoomUID))
            {
                return vrooms[maintenanceRoomUID] as IVroom;
            }
            
            return null;
        }

        // VRoomManagerを取得
        public static object? GetVRoomManager()
        {
            Hub hub = GetHub();
            if (hub == null) return null;
            
            PropertyInfo vworldProperty = typeof(Hub).GetProperty(
                "vworld",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (vworldProperty == null) return null;
            
            object? vworld = vworldProperty.GetValue(hub, null);
            if (vworld == null) return null;
            
            PropertyInfo vroomManagerProperty = vworld.GetType().GetProperty(
                "VRoomManager",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (vroomManagerProperty == null) return null;
            
            return vroomManagerProperty.GetValue(vworld);
        }


        // 指定された座標から該当するIVroomを取得
        public static IVroom? GetRoomForPosition(Vector3 position, object? vRoomManager)
        {
            if (vRoomManager == null) return null;
            
            // VRoomManager内のすべてのIVroomを取得して座標判定
            FieldInfo vroomsField = vRoomManager.GetType().GetField(
                "_vrooms",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (vroomsField == null) return null;
            
            System.Collections.IDictionary? vrooms = vroomsField.GetValue(vRoomManager) as System.Collections.IDictionary;
            if (vrooms == null) return null;
            
            // 各IVroomのPropertyの境界を確認
            foreach (System.Collections.DictionaryEntry entry in vrooms)
            {
                IVroom? vroom = entry.Value as IVroom;
                if (vroom == null) continue;
                
                // IVroomインターフェースのProperty (GameRoomのProperty) から境界を確認
                FieldInfo propertyField = vroom.GetType().GetField(
                    "Property",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (propertyField == null) continue;
                
                object? gameRoomProperty = propertyField.GetValue(vroom);
                if (gameRoomProperty == null) continue;
                
                // GameRoomのPropertyから境界情報を取得 (Min, Maxフィールド)
                FieldInfo minField = gameRoomProperty.GetType().GetField(
                    "Min",
                    BindingFlags.Public | BindingFlags.Instance
                );
                FieldInfo maxField = gameRoomProperty.GetType().GetField(
                    "Max",
                    BindingFlags.Public | BindingFlags.Instance
                );
                
                if (minField != null && maxField != null)
                {
                    // Property.Min and Property.Max are 2D. Their y component holds world z, so
                    // the test runs on the horizontal plane only and height is ignored.
                    Vector2 min = (Vector2)minField.GetValue(gameRoomProperty);
                    Vector2 max = (Vector2)maxField.GetValue(gameRoomProperty);
                    
                    // x,z座標で判定（UID/actorIDじゃなく、x,z座標のMin/Maxで判定）
                    if (position.x >= min.x && position.x <= max.x &&
                        position.z >= min.y && position.z <= max.y)
                    {
                        return vroom;
                    }
                }
            }
            
            return null;
        }

        // 指定されたアクター（プレイヤー）が属するIVroomを取得
        public static IVroom? GetCurrentRoom()
        {
            // The lookup runs in stages. The first room whose FindPlayerByUID knows the local
            // player's UID decides the result. After that comes the first Game-type room that
            // contains the player's position, and last the maintenance room.
            Hub hub = GetHub();
            if (hub == null) return null;
            
            // まずアクター（プレイヤー）のUIDから直接IVroomを特定
            Mimic.Actors.ProtoActor localActor = GetLocalPlayer();
            if (localActor != null)
            {
                // ローカルプレイヤーのUIDを取得
                object? localUID = null;
                PropertyInfo uidProperty = localActor.GetType().GetProperty(
                    "UID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (uidProperty != null)
                {
                    localUID = uidProperty.GetValue(localActor);
                }
                else
                {
                    FieldInfo uidField = localActor.GetType().GetField(
                        "UID",
                        BindingFlags.Public | BindingFlags.Instance
                    );
                    if (uidField != null)
                    {
                        localUID = uidField.GetValue(localActor);
                    }
                }
                
                if (localUID != null)
                {
                    // VRoomManager経由で全ルームを取得
                    object? vroomManager = GetVRoomManager();
                    if (vroomManager != null)
                    {
                        FieldInfo vroomsField = vroomManager.GetType().GetField(
                            "_vrooms",
                            BindingFlags.NonPublic | BindingFlags.Instance
                        );
                        if (vroomsField != null)
                        {
                            System.Collections.IDictionary? vrooms = vroomsField.GetValue(vroomManager) as System.Collections.IDictionary;
                            if (vrooms != null)
                            {
                                // 各ルームでプレイヤーを検索
                                foreach (System.Collections.DictionaryEntry entry in vrooms)
                                {
                                    IVroom? vroom = entry.Value as IVroom;
                                    if (vroom == null) continue;
                                    
                                    // IVroom.FindPlayerByUIDメソッドを呼び出し
                                    MethodInfo findPlayerByUIDMethod = typeof(IVroom).GetMethod(
                                        "FindPlayerByUID",
                                        BindingFlags.Public | BindingFlags.Instance
                                    );
                                    
                                    if (findPlayerByUIDMethod != null)
                                    {
                                        // A UID whose boxed type does not match the method's
                                        // parameter throws ArgumentException here and is not
                                        // caught.
                                        object? vplayer = findPlayerByUIDMethod.Invoke(vroom, new object[] { localUID });
                                        if (vplayer != null)
                                        {
                                            // VPlayerからVRoomを取得
                                            FieldInfo vroomField = vplayer.GetType().GetField(
                                                "VRoom",
                                                BindingFlags.Public | BindingFlags.Instance
                                            );
                                            if (vroomField != null)
                                            {
                                                IVroom? foundVroom = vroomField.GetValue(vplayer) as IVroom;
                                                if (foundVroom != null)
                                                {
                                                    return foundVroom;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // アクターから取得できない場合は、座標ベースで取得（フォールバック）
            object? vroomMgr = GetVRoomManager();
            if (vroomMgr == null) return null;
            
            FieldInfo managerVroomsField = vroomMgr.GetType().GetField(
                "_vrooms",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (managerVroomsField != null)
            {
                System.Collections.IDictionary? vrooms = managerVroomsField.GetValue(vroomMgr) as System.Collections.IDictionary;
                if (vrooms != null)
                {
                    // 現在のプレイヤー位置を取得
                    Vector3 currentPosition = Vector3.zero;
                    if (localActor != null)
                    {
                        currentPosition = GetCurrentPosition(localActor);
                    }
                    
                    // 最初にGameエリア(ワールド)のルームを優先的に確認
                    // GameエリアのvRoomTypeがGameであることを確認
                    foreach (System.Collections.DictionaryEntry entry in vrooms)
                    {
                        IVroom? vroom = entry.Value as IVroom;
                        if (vroom == null) continue;
                        
                        // Propertyから情報を取得
                        FieldInfo propertyField = vroom.GetType().GetField(
                            "Property",
                            BindingFlags.Public | BindingFlags.Instance
                        );
                        if (propertyField == null) continue;
                        
                        object? gameRoomProperty = propertyField.GetValue(vroom);
                        if (gameRoomProperty == null) continue;
                        
                        // vRoomTypeがGameかどうかを確認
                        FieldInfo vRoomTypeField = gameRoomProperty.GetType().GetField(
                            "vRoomType",
                            BindingFlags.Public | BindingFlags.Instance
                        );
                        
                        if (vRoomTypeField != null)
                        {
                            object? vRoomType = vRoomTypeField.GetValue(gameRoomProperty);
                            
                            // vRoomTypeがGameの場合、境界を確認
                            string vRoomTypeStr = vRoomType?.ToString() ?? "";
                            // The enum is compared through its name, so renaming the Game member
                            // silently turns this stage off.
                            if (vRoomTypeStr == "Game")
                            {
                                FieldInfo minField = gameRoomProperty.GetType().GetField(
                                    "Min",
                                    BindingFlags.Public | BindingFlags.Instance
                                );
                                FieldInfo maxField = gameRoomProperty.GetType().GetField(
                                    "Max",
                                    BindingFlags.Public | BindingFlags.Instance
                                );
                                
                                if (minField != null && maxField != null)
                                {
                                    Vector2 min = (Vector2)minField.GetValue(gameRoomProperty);
                                    Vector2 max = (Vector2)maxField.GetValue(gameRoomProperty);
                                    
                                    // x,z座標で判定（プレイヤーが取得できない場合は境界に関係なく返す）
                                    if ((currentPosition.x >= min.x && currentPosition.x <= max.x &&
                                        currentPosition.z >= min.y && currentPosition.z <= max.y) ||
                                        localActor == null)
                                    {
                                        return vroom; // Gameエリアのルームを見つけた
                                    }
                                }
                                else
                                {
                                    // 境界情報がない場合はGameタイプのルームを返す
                                    return vroom;
                                }
                            }
                        }
                    }
                    
                    // Gameタイプのルームが見つからない場合は、Host0（メンテナンスルーム）を返す
                    MethodInfo getHost0UIDMethod = vroomMgr.GetType().GetMethod(
                        "GetMaintenenceRoomUID",
                        BindingFlags.Public | BindingFlags.Instance
                    );
                    if (getHost0UIDMethod != null)
                    {
                        object? host0UID = getHost0UIDMethod.Invoke(vroomMgr, null);
                        // The same long-cast and key-type rules apply here as in
                        // GetMaintenanceRoom. Unlike that method, this fallback does not require
                        // host mode.
                        if (host0UID != null && (long)host0UID != 0 && vrooms.Contains(host0UID))
                        {
                            return vrooms[host0UID] as IVroom;
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// SpawnLootingObject の呼び出しを数引数差分に耐えるようにリフレクションで実行する。
        /// 末尾の spawnPointIndex / prevProjectileActorID / projectileDropTime / ignoreNav は、
        /// 対応アセンブリでオーバーロードが異なるため、メソッドの実パラメータから値を割り当てる。
        /// </summary>
        public static int SpawnLootingObjectCompat(
            IVroom? room,
            ItemElement? itemElement,
            ReluProtocol.PosWithRot posWithRot,
            bool isIndoor,
            ReluProtocol.Enum.ReasonOfSpawn reasonOfSpawn,
            int spawnPointIndex = 0,
            int prevProjectileActorID = 0,
            long projectileDropTime = 0L,
            bool ignoreNav = false)
        {
            // Returns 0 when no room or item is given, when no overload matches, or when the
            // method returns something other than an int. Callers cannot tell these cases apart
            // from a real result of 0.
            if (room == null || itemElement == null) return 0;

            var method = room.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "SpawnLootingObject")
                .Select(m => new { Method = m, Parameters = m.GetParameters() })
                .Where(x => x.Parameters.Length >= 4
                         && x.Parameters[0].ParameterType == typeof(ItemElement)
                         && x.Parameters[1].ParameterType == typeof(ReluProtocol.PosWithRot)
                         && x.Parameters[2].ParameterType == typeof(bool)
                         && x.Parameters[3].ParameterType == typeof(ReluProtocol.Enum.ReasonOfSpawn))
                .OrderByDescending(x => x.Parameters.Length)
                .FirstOrDefault();

            if (method == null) return 0;

            var args = new object?[method.Parameters.Length];
            args[0] = itemElement;
            args[1] = posWithRot;
            args[2] = isIndoor;
            args[3] = reasonOfSpawn;

            for (int i = 4; i < method.Parameters.Length; i++)
            {
                var p = method.Parameters[i];
                var extraIndex = i - 4;
                // Each optional argument is used only when both its position and its type agree.
                // Given (…, int, long), the long at extra position 1 fails the int check and
                // receives 0L, not projectileDropTime.
                if (extraIndex == 0 && p.ParameterType == typeof(int))
                {
                    args[i] = spawnPointIndex;
                }
                else if (extraIndex == 1 && p.ParameterType == typeof(int))
                {
                    args[i] = prevProjectileActorID;
                }
                else if (extraIndex == 2 && p.ParameterType == typeof(long))
                {
                    args[i] = projectileDropTime;
                }
                else if (extraIndex == 3 && p.ParameterType == typeof(bool))
                {
                    args[i] = ignoreNav;
                }
                else
                {
                    args[i] = p.HasDefaultValue
                        ? p.DefaultValue
                        : p.ParameterType.IsValueType
                            ? Activator.CreateInstance(p.ParameterType)
                            : null;
                }
            }

            // Exceptions thrown inside the game method come back wrapped in
            // TargetInvocationException and are not caught here.
            var result = method.Method.Invoke(room, args);
            return result is int n ? n : 0;
        }

        // NavMeshの有効な位置を取得（地面の下にならないように）
        public static Vector3 GetValidSpawnPosition(Vector3 desiredPosition)
        {
            Hub hub = GetHub();
            if (hub == null || _navmanProperty == null)
            {
                PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Hub or navmanProperty is null, returning original position {desiredPosition}");
                return desiredPosition;
            }
            
            object? navman = _navmanProperty.GetValue(hub);
            if (navman == null)
            {
                PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: navman is null, returning original position {desiredPosition}");
                return desiredPosition;
            }
            
            // GetNearestPointOnNavMeshメソッドを呼び出し
            MethodInfo getNearestPointMethod = navman.GetType().GetMethod(
                "GetNearestPointOnNavMesh",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (getNearestPointMethod == null)
            {
                PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: GetNearestPointOnNavMesh method not found, returning original position {desiredPosition}");
                return desiredPosition;
            }
            
            // パラメータ: (Vector3 pos, float maxDistance, out Vector3 nearestPoint)
            object[] parameters = new object[] { desiredPosition, 10f, Vector3.zero };
            bool result = (bool)getNearestPointMethod.Invoke(navman, parameters);
            if (result)
            {
                object nearestPointObj = parameters[2];
                if (nearestPointObj is Vector3 nearestPoint)
                {
                    // 地面より下の場合は、上方向にオフセットを追加して再検索
                    if (nearestPoint.y < -50f)
                    {
                        PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Found position {nearestPoint} is still underground (Y={nearestPoint.y}), searching upward");
                        
                        // 上方向に5mずつ移動しながら有効な位置を探す
                        for (float offsetY = 5f; offsetY <= 350f; offsetY += 5f)
                        {
                            Vector3 testPosition = new Vector3(desiredPosition.x, desiredPosition.y + offsetY, desiredPosition.z);
                            
                            parameters = new object[] { testPosition, 10f, Vector3.zero };
                            result = (bool)getNearestPointMethod.Invoke(navman, parameters);
                            if (result)
                            {
                                object testPointObj = parameters[2];
                                if (testPointObj is Vector3 testPoint)
                                {
                                    // 地面より上の位置が見つかった場合
                                    if (testPoint.y > -50f)
                                    {
                                        // X, Z座標は維持し、Y座標のみ調整
                                        Vector3 adjustedPosition = new Vector3(desiredPosition.x, testPoint.y, desiredPosition.z);
                                        PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Found valid position above ground: {adjustedPosition} (searched {offsetY}m upward from {desiredPosition.y})");
                                        return adjustedPosition;
                                    }
                                }
                            }
                        }
                        
                        // 上方向で見つからなかった場合は、元のnearestPointを返す（ログに記録）
                        PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Upward search failed, using navmesh result {nearestPoint}");
                        return nearestPoint;
                    }
                    else
                    {
                        // 地面より上の場合は、nearestPointをそのまま使用
                        PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Adjusted position from {desiredPosition} to {nearestPoint}");
                        return nearestPoint;
                    }
                }
            }
            
            // navmeshにない場合は、元の座標が地面より下にあるかチェック
            if (desiredPosition.y < -50f)
            {
                PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Desired position {desiredPosition} is underground and navmesh lookup failed, searching upward");
                
                // 元の高さから上方向に5mずつ移動しながら有効な位置を探す（最大350m）
                for (float offsetY = 0f; offsetY <= 350f; offsetY += 5f)
                {
                    Vector3 testPosition = new Vector3(desiredPosition.x, desiredPosition.y + offsetY, desiredPosition.z);
                    
                    parameters = new object[] { testPosition, 10f, Vector3.zero };
                    result = (bool)getNearestPointMethod.Invoke(navman, parameters);
                    if (result)
                    {
                        object testPointObj = parameters[2];
                        if (testPointObj is Vector3 testPoint)
                        {
                            // 地面より上の有効な位置が見つかった場合
                            if (testPoint.y > -50f)
                            {
                                Vector3 adjustedPosition = new Vector3(desiredPosition.x, testPoint.y, desiredPosition.z);
                                PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Found position by searching upward: {adjustedPosition} (searched {offsetY}m upward)");
                                return adjustedPosition;
                            }
                        }
                    }
                }
            }
            
            // 半径を広げて再検索
            parameters = new object[] { desiredPosition, 100f, Vector3.zero };
            result = (bool)getNearestPointMethod.Invoke(navman, parameters);
            if (result)
            {
                object pointObj = parameters[2];
                if (pointObj is Vector3 point)
                {
                    PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Adjusted position (large radius) from {desiredPosition} to {point}");
                    return point;
                }
            }
            
            PriroTiaMod.Instance.Logger.Msg($"GetValidSpawnPosition: Could not find valid navmesh position for {desiredPosition}, returning original");
            // 見つからない場合は、元の座標を返す（地面より下かもしれないので、呼び出し側でチェック可能）
            return desiredPosition;
        }

        // プレイヤーをテレポート
        public static void TeleportPlayer(Mimic.Actors.ProtoActor player, Vector3 position)
        {
            if (player == null) return;
            
            // The current facing is kept so that a teleport changes only the position.
            Vector3 currentRotation = player.transform.rotation.eulerAngles;
            player.Teleport(position, currentRotation, false);
            PriroTiaMod.Instance.Logger.Msg($"TeleportPlayer: Teleported player to {position}");
        }

        // 現在のルームからActorIDでVActorを取得
        public static VActor? GetVActorByActorId(int actorId)
        {
            IVroom? vroom = GetCurrentRoom();
            if (vroom == null) return null;
            
            // FindActorByObjectIDメソッドを呼び出し
            MethodInfo findActorMethod = typeof(IVroom).GetMethod(
                "FindActorByObjectID",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (findActorMethod == null) return null;
            
            return findActorMethod.Invoke(vroom, new object[] { actorId }) as VActor;
        }

        // シーン内でActorIDでプレイヤーを検索
        public static Mimic.Actors.ProtoActor? GetProtoActorByActorID(int actorID)
        {
            // FindObjectsOfType scans every loaded object each time it is called, so avoid calling
            // it in per-frame loops. Inactive objects are not returned.
            ProtoActor[]? allActors = UnityEngine.Object.FindObjectsOfType<Mimic.Actors.ProtoActor>();
            if (allActors == null) return null;
            
            return allActors.FirstOrDefault(p => p != null && p.ActorID == actorID);
        }
        
        // ActorIDでプレイヤーを取得（安全版）
        public static Mimic.Actors.ProtoActor? GetPlayerByActorID(int actorID)
        {
            // Actor IDs of zero or below are treated as "unset" and never looked up.
            if (actorID <= 0) return null;
            return GetProtoActorByActorID(actorID);
        }
        
        // 全ルームの VPlayer オブジェクトを列挙する
        private static IEnumerable<object?> EnumerateAllVPlayers()
        {
            object? vroomManager = GetVRoomManager();
            if (vroomManager == null) yield break;

            FieldInfo vroomsField = vroomManager.GetType().GetField(
                "_vrooms",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (vroomsField == null) yield break;

            System.Collections.IDictionary? vrooms = vroomsField.GetValue(vroomManager) as System.Collections.IDictionary;
            if (vrooms == null) yield break;

            // The private field is looked up on the IVroom type itself. If it is declared only on
            // a class that implements IVroom, this returns null and the enumeration yields
            // nothing.
            FieldInfo vPlayerDictField = typeof(IVroom).GetField(
                "_vPlayerDict",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (vPlayerDictField == null) yield break;

            foreach (System.Collections.DictionaryEntry entry in vrooms)
            {
                IVroom? vroom = entry.Value as IVroom;
                if (vroom == null) continue;

                System.Collections.IDictionary? vPlayerDict = vPlayerDictField.GetValue(vroom) as System.Collections.IDictionary;
                if (vPlayerDict == null) continue;

                foreach (System.Collections.DictionaryEntry pair in vPlayerDict)
                {
                    if (pair.Value != null) yield return pair.Value;
                }
            }
        }

        // VPlayer から ProtoActor を引くヘルパー
        private static ProtoActor? GetProtoActorForVPlayer(object? vPlayer)
        {
            if (vPlayer == null) return null;

            PropertyInfo objectIDProp = vPlayer.GetType().GetProperty(
                "ObjectID",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (objectIDProp == null) return null;

            object? objectID = objectIDProp.GetValue(vPlayer);
            // Only a boxed int ObjectID is accepted; any other numeric type makes this method
            // return null.
            if (objectID is not int actorID) return null;

            return GetPlayerByActorID(actorID);
        }
        
        public static object? GetVActor(ProtoActor protoActor)
        {
            if (protoActor == null) return null;
            
            // Non-host clients get null before any lookup is made.
            if (!IsHost()) return null; // ホストでない場合はnullを返す
            
            IVroom? room = GetCurrentRoom();
            if (room == null)
            {
                PriroTiaMod.Instance.Logger.Msg($"GetVActor: Room is null");
                return null;
            }
            
            // 方法1: 現在のルームからActorIDで検索
            MethodInfo findActorMethod = typeof(IVroom).GetMethod(
                "FindActorByObjectID",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (findActorMethod != null)
            {
                // The first result can be a VActor, and the second (UID) result is a VPlayer. That
                // is why the return type is object, and callers must check which kind they
                // received.
                object? vActor = findActorMethod.Invoke(room, new object[] { protoActor.ActorID });
                if (vActor != null)
                {
                    return vActor;
                }
            }
            
            // 方法2: ProtoActorのUIDから直接検索
            object? uid = null;
            PropertyInfo uidProperty = protoActor.GetType().GetProperty(
                "UID",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (uidProperty != null)
            {
                uid = uidProperty.GetValue(protoActor);
            }
            else
            {
                FieldInfo uidField = protoActor.GetType().GetField(
                    "UID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (uidField != null)
                {
                    uid = uidField.GetValue(protoActor);
                }
            }
            
            if (uid != null)
            {
                MethodInfo findPlayerMethod = typeof(IVroom).GetMethod(
                    "FindPlayerByUID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (findPlayerMethod != null)
                {
                    object? vPlayer = findPlayerMethod.Invoke(room, new object[] { uid });
                    if (vPlayer != null)
                    {
                        return vPlayer;
                    }
                }
            }
            
            PriroTiaMod.Instance.Logger.Msg($"GetVActor: Could not find VActor for ActorID={protoActor.ActorID}");
            return null;
        }
        
        // VoiceUIDからプレイヤー(ProtoActor)を検索 (IVroomインターフェースから検索)
        public static Mimic.Actors.ProtoActor? GetPlayerByVoiceUID(string? voiceUID)
        {
            if (string.IsNullOrEmpty(voiceUID))
            {
                PriroTiaMod.Instance?.Logger?.Warning("GetPlayerByVoiceUID: voiceUID is null or empty");
                return null;
            }

            // 全ルームを列挙して VoiceUID が一致する VPlayer を探す。
            int searched = 0;
            foreach (object? vPlayer in EnumerateAllVPlayers())
            {
                searched++;
                // Nullable annotations aside, the enumerator never yields null, so GetType is safe
                // on every item it returns.
                PropertyInfo voiceUIDProp = vPlayer.GetType().GetProperty(
                    "VoiceUID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (voiceUIDProp == null) continue;

                string? currentVoiceUID = voiceUIDProp.GetValue(vPlayer)?.ToString();
                // Matching is ordinal and case-sensitive. The first matching VPlayer ends the
                // search even when its actor cannot be found, and a later duplicate is never
                // tried.
                if (!string.Equals(currentVoiceUID, voiceUID, StringComparison.Ordinal)) continue;

                ProtoActor? protoActor = GetProtoActorForVPlayer(vPlayer);
                if (protoActor != null)
                {
                    PriroTiaMod.Instance?.Logger?.Msg($"GetPlayerByVoiceUID: Found player with VoiceUID {voiceUID}, ActorID={protoActor.ActorID}, Name={protoActor.nickName ?? protoActor.gameObject.name}");
                }
                else
                {
                    PriroTiaMod.Instance?.Logger?.Warning($"GetPlayerByVoiceUID: Found VPlayer with matching VoiceUID {voiceUID}, but ProtoActor not found");
                }
                return protoActor;
            }

            PriroTiaMod.Instance?.Logger?.Warning($"GetPlayerByVoiceUID: Could not find player with VoiceUID {voiceUID} (checked {searched} VPlayers)");
            return null;
        }

        // displayNameに見えるか(VoiceUIDっぽい文字列は除外)。
        private static bool LooksLikeDisplayName(string? value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            // 長すぎる値は名前扱いしない
            if (value.Length > 40) return false;
            // 短い値は名前とみなす
            if (value.Length <= 10) return true;
            // ハイフンを含む長い文字列は VoiceUID 系とみなして除外
            if (value.IndexOf('-') >= 0) return false;
            return true;
        }

        // tabletのdisplayNameからプレイヤーを検索。
        // 全ルームを列挙し、ProtoActor.nickName / actorName / GameObject名の
        // 一致、または nickName / actorName の部分一致で判定する。
        public static Mimic.Actors.ProtoActor? GetPlayerByDisplayName(string? displayName)
        {
            if (string.IsNullOrEmpty(displayName)) return null;

            // Matching is on lowercase text with the invariant culture, with outer spaces trimmed.
            // Input that is only whitespace becomes empty and is rejected.
            string target = displayName.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(target)) return null;

            // 全ルーム / 全 VPlayer を走査し、最初に一致したプレイヤーを返す。
            foreach (object? vPlayer in EnumerateAllVPlayers())
            {
                ProtoActor? protoActor = GetProtoActorForVPlayer(vPlayer);
                if (protoActor == null) continue;

                string nickName = (protoActor.nickName ?? "").Trim().ToLowerInvariant();
                string syncActorName = (protoActor.netSyncActorData?.actorName ?? "").Trim().ToLowerInvariant();
                string goName = protoActor.gameObject != null ? protoActor.gameObject.name.Trim().ToLowerInvariant() : "";

                // Substring matches allow short inputs to hit the wrong player; for example, "an"
                // matches both "Dan" and "Ann". The first player in room enumeration order wins.
                if (nickName == target || syncActorName == target || goName == target ||
                    (nickName.Length > 0 && nickName.Contains(target)) ||
                    (syncActorName.Length > 0 && syncActorName.Contains(target)))
                {
                    PriroTiaMod.Instance?.Logger?.Msg($"GetPlayerByDisplayName: Found player '{displayName}' -> ActorID={protoActor.ActorID}, nickName={protoActor.nickName}, actorName={protoActor.netSyncActorData?.actorName}");
                    return protoActor;
                }
            }

            PriroTiaMod.Instance?.Logger?.Warning($"GetPlayerByDisplayName: No player matching name '{displayName}'");
            return null;
        }

        // SteamIDからプレイヤーを取得
        public static Mimic.Actors.ProtoActor? GetPlayerBySteamID(ulong steamID)
        {
            if (steamID == 0 || PriroTiaMod.Instance == null)
                return null;

            string voiceUID = PriroTiaMod.Instance.GetVoiceUIDFromSteamID(steamID);
            // The sentinel "Unknown" is treated as a failed lookup, compared without regard to
            // case.
            if (string.IsNullOrEmpty(voiceUID) || string.Equals(voiceUID, "Unknown", StringComparison.OrdinalIgnoreCase))
                return null;

            return GetPlayerByVoiceUID(voiceUID);
        }

        // EffectRequestからargumentsを取得
        public static Newtonsoft.Json.Linq.JToken? GetArgumentsFromRequest(ConnectorLib.JSON.EffectRequest request)
        {
            if (request == null) return null;
            
            try
            {
                if (GetArgumentsObjectFromRequest(request) is Newtonsoft.Json.Linq.JToken token)
                {
                    return token;
                }
            }
            catch
            {
            }
            
            return null;
        }
        
        // EffectRequestから requesterActorID / requesterVoiceUID を取得
        public static int? GetRequesterActorIDFromRequest(ConnectorLib.JSON.EffectRequest request)
        {
            // A null request still returns the forwarded context rather than null, because
            // handlers that run inside a forwarded context may hold no request of their own.
            if (request == null) return _currentForwardedRequesterActorId;

            try
            {
                object? argsObj = GetArgumentsObjectFromRequest(request);
                // The extra null check is redundant after the pattern match; both branches reach
                // the same result.
                if (argsObj is Newtonsoft.Json.Linq.JToken args && args != null)
                {
                    Newtonsoft.Json.Linq.JToken? actorToken = args["ccRequesterActorId"];
                    // An ID only counts when it parses to a positive value. A zero, negative or
                    // non-numeric ccRequesterActorId falls through to the thread-local context.
                    if (actorToken != null && int.TryParse(actorToken.ToString(), out int actorId) && actorId > 0)
                    {
                        return actorId;
                    }
                }
            }
            catch
            {
            }

            // Parse failures and indexer exceptions are swallowed on purpose. A malformed
            // arguments payload degrades to the forwarded context and never throws into effect
            // handling.
            return _currentForwardedRequesterActorId;
        }

        public static string? GetRequesterVoiceUIDFromRequest(ConnectorLib.JSON.EffectRequest request)
        {
            if (request == null) return _currentForwardedRequesterVoiceUid;

            try
            {
                object? argsObj = GetArgumentsObjectFromRequest(request);
                if (argsObj is Newtonsoft.Json.Linq.JToken args && args != null)
                {
                    string? uid = args["ccRequesterVoiceUID"]?.ToString();
                    if (!string.IsNullOrEmpty(uid))
                    {
                        return uid;
                    }
                }
            }
            catch
            {
            }

            // The same fallback rule as the actor ID: the arguments value wins when it is
            // non-empty, and the thread-local context is used otherwise.
            return _currentForwardedRequesterVoiceUid;
        }

        public static void SetCurrentForwardedRequesterContext(int? requesterActorID, string? requesterVoiceUID)
        {
            // Actor IDs of zero or below and blank or whitespace-only VoiceUIDs are stored as
            // null, so the request getters fall back to "no forwarded requester" instead of
            // resolving a player from an empty value.
            _currentForwardedRequesterActorId = requesterActorID.HasValue && requesterActorID.Value > 0
                ? requesterActorID.Value
                : null;
            _currentForwardedRequesterVoiceUid = string.IsNullOrWhiteSpace(requesterVoiceUID)
                ? null
                : requesterVoiceUID;
        }

        /// <summary>
        /// Call this once the forwarded request is handled. Otherwise the next request on this
        /// thread that carries no requester arguments inherits the previous requester.
        /// </summary>
        public static void ClearCurrentForwardedRequesterContext()
        {
            _currentForwardedRequesterActorId = null;
            _currentForwardedRequesterVoiceUid = null;
        }

        // EffectRequestのargumentsにrequesterActorIDを設定
        public static void SetRequesterActorIDOnRequest(ConnectorLib.JSON.EffectRequest request, int requesterActorID)
        {
            if (request == null || requesterActorID <= 0) return;
            
            try
            {
                object? argsObj = GetArgumentsObjectFromRequest(request);
                Newtonsoft.Json.Linq.JObject? argsObject;
                
                // When the existing arguments are missing or are not a JSON object, a new object
                // replaces them. Any non-object payload, such as an array, is discarded.
                if (argsObj is Newtonsoft.Json.Linq.JObject obj)
                {
                    argsObject = obj;
                }
                else if (argsObj is Newtonsoft.Json.Linq.JToken token && token.Type == Newtonsoft.Json.Linq.JTokenType.Object)
                {
                    argsObject = (Newtonsoft.Json.Linq.JObject)token;
                }
                else
                {
                    // argsObjがnullまたはオブジェクトでない場合は新規作成
                    argsObject = new Newtonsoft.Json.Linq.JObject();
                }
                
                // This mutates the JObject in place. When the request already held an object, the
                // change is visible to every other holder of that object even if the write-back
                // below fails.
                argsObject["ccRequesterActorId"] = (Newtonsoft.Json.Linq.JToken)requesterActorID;
                
                // 設定したargsObjectをrequestに返す
                Type requestType = request.GetType();
                PropertyInfo? argsProperty = requestType.GetProperty("arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic)
                                     ?? requestType.GetProperty("Arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic);
                
                // A writable property is preferred. Only when it is missing or read-only is the
                // backing field written directly.
                if (argsProperty != null && argsProperty.CanWrite)
                {
                    argsProperty.SetValue(request, argsObject);
                    return;
                }
                
                FieldInfo? argsField = requestType.GetField("arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic)
                                 ?? requestType.GetField("Arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic);
                if (argsField == null) return;
                
                argsField.SetValue(request, argsObject);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger?.Warning($"SetRequesterActorIDOnRequest failed: {ex.Message}");
            }
        }

        public static void SetRequesterIdentityOnRequest(ConnectorLib.JSON.EffectRequest request, int? requesterActorID, string? requesterVoiceUID)
        {
            if (request == null) return;

            try
            {
                object? argsObj = GetArgumentsObjectFromRequest(request);
                Newtonsoft.Json.Linq.JObject? argsObject;

                if (argsObj is Newtonsoft.Json.Linq.JObject obj)
                {
                    argsObject = obj;
                }
                else if (argsObj is Newtonsoft.Json.Linq.JToken token && token.Type == Newtonsoft.Json.Linq.JTokenType.Object)
                {
                    argsObject = (Newtonsoft.Json.Linq.JObject)token;
                }
                else
                {
                    argsObject = new Newtonsoft.Json.Linq.JObject();
                }

                // Each key is written only when its value is valid, so a call with one valid value
                // does not erase the other one already stored.
                if (requesterActorID.HasValue && requesterActorID.Value > 0)
                {
                    argsObject["ccRequesterActorId"] = (Newtonsoft.Json.Linq.JToken)requesterActorID.Value;
                }

                if (!string.IsNullOrEmpty(requesterVoiceUID))
                {
                    argsObject["ccRequesterVoiceUID"] = (Newtonsoft.Json.Linq.JToken)requesterVoiceUID;
                }

                Type requestType = request.GetType();
                PropertyInfo? argsProperty = requestType.GetProperty("arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic)
                                     ?? requestType.GetProperty("Arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic);

                if (argsProperty != null && argsProperty.CanWrite)
                {
                    argsProperty.SetValue(request, argsObject);
                    return;
                }

                FieldInfo? argsField = requestType.GetField("arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic)
                                 ?? requestType.GetField("Arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic);
                if (argsField == null) return;

                argsField.SetValue(request, argsObject);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger?.Warning($"SetRequesterIdentityOnRequest failed: {ex.Message}");
            }
        }

        private static object? GetArgumentsObjectFromRequest(ConnectorLib.JSON.EffectRequest request)
        {
            if (request == null) return null;

            Type requestType = request.GetType();
            // IgnoreCase makes the first lookup already match "Arguments"; the second lookup is
            // reached only when neither spelling exists.
            PropertyInfo? argsProperty = requestType.GetProperty("arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic)
                                 ?? requestType.GetProperty("Arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic);
            if (argsProperty != null)
            {
                try
                {
                    // Getter exceptions are swallowed, and the field route is tried next.
                    return argsProperty.GetValue(request);
                }
                catch
                {
                }
            }

            FieldInfo? argsField = requestType.GetField("arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic)
                                 ?? requestType.GetField("Arguments", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic);
            if (argsField != null)
            {
                try
                {
                    return argsField.GetValue(request);
                }
                catch
                {
                }
            }

            return null;
        }
        
        // EffectRequestからtargetVoiceUIDまたはtargetSteamIDを取得
        public static string? GetTargetVoiceUIDFromRequest(ConnectorLib.JSON.EffectRequest request)
        {
            if (request == null) return null;
            
            try
            {
                object? argsObj = GetArgumentsObjectFromRequest(request);
                if (argsObj is Newtonsoft.Json.Linq.JToken args && args != null)
                {
                    // voiceUIDが直接指定されている場合
                    Newtonsoft.Json.Linq.JToken? voiceUIDToken = args["voiceUID"];
                    if (voiceUIDToken != null)
                    {
                        string? voiceUID = voiceUIDToken.ToString();
                        if (!string.IsNullOrEmpty(voiceUID))
                        {
                            return voiceUID;
                        }
                    }
                    
                    // steamIDが指定されている場合
                    Newtonsoft.Json.Linq.JToken? steamIDToken = args["steamID"];
                    if (steamIDToken != null && ulong.TryParse(steamIDToken.ToString(), out ulong steamID))
                    {
                        string? voiceUID = PriroTiaMod.Instance?.GetVoiceUIDFromSteamID(steamID);
                        if (!string.IsNullOrEmpty(voiceUID) && !string.Equals(voiceUID, "Unknown", StringComparison.OrdinalIgnoreCase))
                        {
                            return voiceUID;
                        }
                    }

                    // actorID / targetActorId が指定されている場合
                    Newtonsoft.Json.Linq.JToken? actorToken = args["actorID"] ?? args["targetActorId"];
                    if (actorToken != null && int.TryParse(actorToken.ToString(), out int actorID))
                    {
                        string? voiceUID = GetVoiceUIDForActorID(actorID);
                        if (!string.IsNullOrEmpty(voiceUID))
                        {
                            return voiceUID;
                        }
                    }

                    // リクエスト元のVoiceUIDが指定されている場合
                    Newtonsoft.Json.Linq.JToken? requesterVoiceUIDToken = args["ccRequesterVoiceUID"];
                    if (requesterVoiceUIDToken != null)
                    {
                        string? argsRequesterVoiceUID = requesterVoiceUIDToken.ToString();
                        if (!string.IsNullOrEmpty(argsRequesterVoiceUID))
                        {
                            return argsRequesterVoiceUID;
                        }
                    }
                }
                
                // エフェクトコード自体にVoiceUIDが含まれている場合
                string? code = request.code;
                if (!string.IsNullOrEmpty(code))
                {
                    string[] supportedPrefixes = new[]
                    {
                        "healPlayer_", "damagePlayer_", "hurtPlayer_", "fullHealPlayer_",
                        "bind_", "bindRemove_",
                        "giant_", "small_", "giantRemove_", "smallRemove_",
                        "restoreStamina_", "drainStamina_", "infiniteStamina_", "noStamina_",
                        "infiniteStaminaRemove_", "noStaminaRemove_",
                        "speedBoostPlayer_", "slowDownPlayer_"
                    };

                    // Every supported prefix contains exactly one underscore, at its end, so
                    // IndexOf('_') returns the end of the prefix. For "bind_ABCDEFGHIJK" this
                    // extracts "ABCDEFGHIJK".
                    string? matchedPrefix = supportedPrefixes.FirstOrDefault(prefix => code.StartsWith(prefix));
                    if (!string.IsNullOrEmpty(matchedPrefix))
                    {
                        int underscoreIndex = code.IndexOf('_');
                        if (underscoreIndex >= 0 && underscoreIndex < code.Length - 1)
                        {
                            string extractedVoiceUID = code.Substring(underscoreIndex + 1);
                            // Only values longer than 10 characters are taken as UIDs; shorter
                            // suffixes fall through to the requester lookup.
                            if (!string.IsNullOrEmpty(extractedVoiceUID) && extractedVoiceUID.Length > 10)
                            {
                                // VoiceUIDらしき文字列が含まれている場合（簡易的な判定）
                                return extractedVoiceUID;
                            }
                        }
                    }
                }

                string? requesterVoiceUID = GetRequesterVoiceUIDFromRequest(request);
                if (!string.IsNullOrEmpty(requesterVoiceUID))
                {
                    return requesterVoiceUID;
                }

                int? requesterActorID = GetRequesterActorIDFromRequest(request);
                if (requesterActorID.HasValue)
                {
                    // This can return null even though a requester ID exists, when no VPlayer has
                    // that ObjectID.
                    return GetVoiceUIDForActorID(requesterActorID.Value);
                }
            }
            catch
            {
            }
            
            return null;
        }

        // ローカルプレイヤーのVoiceUIDを取得
        public static string? GetLocalVoiceUID()
        {
            Mimic.Actors.ProtoActor? localPlayer = GetLocalPlayer();
            if (localPlayer == null) return null;

            IVroom? vroom = GetCurrentRoom();
            if (vroom == null) return null;

            FieldInfo vPlayerDictField = typeof(IVroom).GetField(
                "_vPlayerDict",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (vPlayerDictField == null) return null;

            System.Collections.IDictionary? vPlayerDict = vPlayerDictField.GetValue(vroom) as System.Collections.IDictionary;
            if (vPlayerDict == null) return null;

            foreach (System.Collections.DictionaryEntry entry in vPlayerDict)
            {
                object? vPlayer = entry.Value;
                if (vPlayer == null) continue;

                PropertyInfo objectIDProperty = vPlayer.GetType().GetProperty(
                    "ObjectID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (objectIDProperty == null) continue;

                object? objectID = objectIDProperty.GetValue(vPlayer);
                // The first VPlayer that matches the local actor ID ends the search, even when it
                // has no VoiceUID.
                if (objectID == null || objectID is not int localActorID || localActorID != localPlayer.ActorID) continue;

                PropertyInfo voiceUIDProperty = vPlayer.GetType().GetProperty(
                    "VoiceUID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (voiceUIDProperty != null)
                {
                    string? voiceUID = voiceUIDProperty.GetValue(vPlayer)?.ToString();
                    if (!string.IsNullOrEmpty(voiceUID)) return voiceUID;
                }

                return null;
            }

            return null;
        }
        
        // EffectRequestからターゲットプレイヤーを取得（VoiceUID重視）
        public static Mimic.Actors.ProtoActor? GetTargetPlayer(ConnectorLib.JSON.EffectRequest request, out bool wasVoiceUIDProvided, BepInEx.Logging.ManualLogSource? logger = null)
        {
            wasVoiceUIDProvided = false;
            
            // 1. まずVoiceUIDを確認（最優先）
            try
            {
                object? argsObj = GetArgumentsObjectFromRequest(request);
                if (argsObj != null)
                {
                    if (argsObj is Newtonsoft.Json.Linq.JToken args && args != null)
                    {
                        // voiceUIDが直接指定されている場合
                        Newtonsoft.Json.Linq.JToken? voiceUIDToken = args["voiceUID"];
                        if (voiceUIDToken != null)
                        {
                            string? voiceUID = voiceUIDToken.ToString();
                            if (!string.IsNullOrEmpty(voiceUID))
                            {
                                wasVoiceUIDProvided = true;
                                ProtoActor? playerByVoiceUID = GetPlayerByVoiceUID(voiceUID);
                                // An explicit voiceUID that does not match is retried as a display
                                // name only when it looks like one.
                                if (playerByVoiceUID == null && LooksLikeDisplayName(voiceUID))
                                {
                                    playerByVoiceUID = GetPlayerByDisplayName(voiceUID);
                                }
                                return playerByVoiceUID;
                            }
                        }
                        
                        // steamIDが指定されている場合
                        Newtonsoft.Json.Linq.JToken? steamIDToken = args["steamID"];
                        if (steamIDToken != null && ulong.TryParse(steamIDToken.ToString(), out ulong steamID) && steamID != 0)
                        {
                            wasVoiceUIDProvided = true;
                            ProtoActor? playerBySteamID = GetPlayerBySteamID(steamID);
                            // This deliberately returns null instead of falling through, so that
                            // an explicit SteamID never silently targets the local player.
                            if (playerBySteamID == null) return null;
                            return playerBySteamID;
                        }

                        // actorID / targetActorId が指定されている場合
                        Newtonsoft.Json.Linq.JToken? actorToken = args["actorID"] ?? args["targetActorId"];
                        // Unlike GetTargetVoiceUIDFromRequest, this path needs a non-zero SteamID
                        // and a positive actor ID before it counts a value as given.
                        if (actorToken != null && int.TryParse(actorToken.ToString(), out int actorID) && actorID > 0)
                        {
                            wasVoiceUIDProvided = true;
                            logger?.Msg($"GetTargetPlayer: Looking for player with ActorID from arguments: {actorID}");
                            ProtoActor? playerByActorID = GetPlayerByActorID(actorID);
                            if (playerByActorID == null)
                            {
                                logger?.Error($"GetTargetPlayer: Could not find player with ActorID {actorID}");
                                return null;
                            }
                            logger?.Msg($"GetTargetPlayer: Found player with ActorID {actorID}, Name={playerByActorID.nickName ?? playerByActorID.gameObject.name}");
                            return playerByActorID;
                        }

                    }
                    // NOTE: argumentsが存在するが内容が無い場合は、後段のrequesterVoiceUIDフォールバックへ進む
                }
                
                // 2. エフェクトコードに対象VoiceUIDを含む実装を処理
                string? code = request.code;
                if (!string.IsNullOrEmpty(code))
                {
                    string[] supportedPrefixes = new[]
                    {
                        "healPlayer_", "damagePlayer_", "hurtPlayer_", "fullHealPlayer_",
                        "bind_", "bindRemove_",
                        "giant_", "small_", "giantRemove_", "smallRemove_",
                        "restoreStamina_", "drainStamina_", "infiniteStamina_", "noStamina_",
                        "infiniteStaminaRemove_", "noStaminaRemove_",
                        "speedBoostPlayer_", "slowDownPlayer_"
                    };

                    string? matchedPrefix = supportedPrefixes.FirstOrDefault(prefix => code.StartsWith(prefix));
                    if (!string.IsNullOrEmpty(matchedPrefix))
                    {
                        string? extractedVoiceUID = null;
                        int underscoreIndex = code.IndexOf('_');
                        if (underscoreIndex >= 0 && underscoreIndex < code.Length - 1)
                        {
                            extractedVoiceUID = code.Substring(underscoreIndex + 1);
                        }

                        if (!string.IsNullOrEmpty(extractedVoiceUID))
                        {
                            wasVoiceUIDProvided = true;
                            // Suffixes of 10 characters or fewer skip the UID lookup and are tried
                            // only as display names, so short names still resolve.
                            ProtoActor? playerByVoiceUID = extractedVoiceUID!.Length > 10
                                ? GetPlayerByVoiceUID(extractedVoiceUID)
                                : null;
                            // tabletのdisplayNameは空白入りのことが多く、VoiceUID前提だと取れないのでフォールバック
                            if (playerByVoiceUID == null && LooksLikeDisplayName(extractedVoiceUID))
                            {
                                playerByVoiceUID = GetPlayerByDisplayName(extractedVoiceUID);
                            }
                            if (playerByVoiceUID != null)
                            {
                                return playerByVoiceUID;
                            }
                            return null;
                        }
                    }
                }
            }
            catch (System.MissingFieldException)
            {
                // argumentsフィールドが存在しない場合は、ローカルプレイヤーにフォールバック
                logger?.Warning($"GetTargetPlayer: arguments field not found, using local player");
            }
            catch (Exception ex)
            {
                logger?.Error($"GetTargetPlayer: Error accessing arguments field: {ex}");
            }
            
            // argumentsにVoiceUIDがない場合は、forwarded requester / requester / local の順に解決する
            string? requesterVoiceUID = GetRequesterVoiceUIDFromRequest(request);
            if (!string.IsNullOrEmpty(requesterVoiceUID))
            {
                ProtoActor? requesterPlayer = GetPlayerByVoiceUID(requesterVoiceUID);
                if (requesterPlayer != null)
                {
                    return requesterPlayer;
                }
            }

            int? requesterActorID = GetRequesterActorIDFromRequest(request);
            // Any forwarded thread context takes part here too, because the getters fall back to
            // it.
            if (requesterActorID.HasValue)
            {
                ProtoActor? requesterByActorID = GetPlayerByActorID(requesterActorID.Value);
                if (requesterByActorID != null)
                {
                    return requesterByActorID;
                }
            }

            // ローカルプレイヤーを返す
            return GetLocalPlayer();
        }

        // ActorIDに対応するVoiceUIDを取得 (IVroomから検索)
        public static string? GetVoiceUIDForActorID(int actorID)
        {
            if (actorID <= 0) return null;

            // 全ルーム横断で VPlayer を列挙して照合する。
            // ※ ActorIDが重複した場合は最初にヒットした値を返す
            foreach (object? vPlayer in EnumerateAllVPlayers())
            {
                if (vPlayer == null) continue;

                PropertyInfo objectIDProp = vPlayer.GetType().GetProperty(
                    "ObjectID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (objectIDProp == null) continue;

                object? objectID = objectIDProp.GetValue(vPlayer);
                if (objectID == null || objectID is not int actorIDValue || actorIDValue != actorID) continue;

                PropertyInfo voiceUIDProp = vPlayer.GetType().GetProperty(
                    "VoiceUID",
                    BindingFlags.Public | BindingFlags.Instance
                );
                return voiceUIDProp?.GetValue(vPlayer)?.ToString();
            }

            return null;
        }

        public static Mimic.Actors.ProtoActor? GetRequesterPlayer(ConnectorLib.JSON.EffectRequest request, BepInEx.Logging.ManualLogSource? logger = null)
        {
            if (request == null) return null;

            string? requesterVoiceUID = GetRequesterVoiceUIDFromRequest(request);
            if (!string.IsNullOrEmpty(requesterVoiceUID))
            {
                Mimic.Actors.ProtoActor? byVoiceUID = GetPlayerByVoiceUID(requesterVoiceUID);
                if (byVoiceUID != null)
                {
                    return byVoiceUID;
                }

                logger?.Warning($"GetRequesterPlayer: Could not resolve requester VoiceUID {requesterVoiceUID}");
            }

            int? requesterActorID = GetRequesterActorIDFromRequest(request);
            if (requesterActorID.HasValue)
            {
                Mimic.Actors.ProtoActor? byActorID = GetPlayerByActorID(requesterActorID.Value);
                if (byActorID != null)
                {
                    return byActorID;
                }

                logger?.Warning($"GetRequesterPlayer: Could not resolve requester ActorID {requesterActorID.Value}");
            }

            // When the requester cannot be resolved, the local player is returned. On the host
            // this means the effect's originator becomes the host's own avatar.
            return GetLocalPlayer();
        }

        public static bool IsPlayerInMaintenanceRoom(Mimic.Actors.ProtoActor? player)
        {
            if (!IsHost() || player == null) return false;

            IVroom? maintenanceRoom = GetMaintenanceRoom();
            object? vroomManager = GetVRoomManager();
            if (maintenanceRoom == null || vroomManager == null) return false;

            // Room membership is decided by position, not by the UID-based lookup, so a player
            // standing inside overlapping bounds can be counted in whichever room is enumerated
            // first.
            IVroom? playerRoom = GetRoomForPosition(GetCurrentPosition(player), vroomManager);
            if (playerRoom == null) return false;

            if (ReferenceEquals(playerRoom, maintenanceRoom)) return true;

            FieldInfo roomIDField = playerRoom.GetType().GetField(
                "RoomID",
                BindingFlags.Public | BindingFlags.Instance
            );
            FieldInfo maintenanceRoomIDField = maintenanceRoom.GetType().GetField(
                "RoomID",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (roomIDField == null || maintenanceRoomIDField == null) return false;

            object? playerRoomID = roomIDField.GetValue(playerRoom);
            object? maintenanceRoomID = maintenanceRoomIDField.GetValue(maintenanceRoom);
            // Equality by RoomID covers room objects that are separate instances but describe the
            // same room.
            return playerRoomID != null && maintenanceRoomID != null && playerRoomID.Equals(maintenanceRoomID);
        }

        public static Mimic.Actors.ProtoActor? GetTargetPlayer(ConnectorLib.JSON.EffectRequest request, BepInEx.Logging.ManualLogSource? logger = null)
        {
            bool wasVoiceUIDProvided;
            return GetTargetPlayer(request, out wasVoiceUIDProvided, logger);
        }
        
        // プレイヤーの現在位置を取得
        public static Vector3 GetCurrentPosition(Mimic.Actors.ProtoActor actor)
        {
            if (actor == null) return Vector3.zero;
            
            // Puppetから位置を取得
            PropertyInfo puppetProperty = actor.GetType().GetProperty(
                "puppet",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
            );
            if (puppetProperty != null)
            {
                object? puppet = puppetProperty.GetValue(actor);
                if (puppet != null)
                {
                    PropertyInfo transformProperty = puppet.GetType().GetProperty(
                        "transform",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance
                    );
                    if (transformProperty != null)
                    {
                        Transform? transform = transformProperty.GetValue(puppet) as Transform;
                        if (transform != null)
                        {
                            Vector3 puppetPosition = transform.position;
                            // Logs on every call and throws NullReferenceException when the mod
                            // instance is not yet set.
                            PriroTiaMod.Instance!.Logger.Msg($"GetCurrentPosition: Using puppet.transform.position = {puppetPosition}");
                            return puppetPosition;
                        }
                    }
                }
            }
            
            // フォールバック: アクターのTransformから位置を取得
            Vector3 position = actor.transform.position;
            PriroTiaMod.Instance!.Logger.Msg($"GetCurrentPosition: Using actor.transform.position = {position}");
            return position;
        }
        
        public static bool IsIndoor(Mimic.Actors.ProtoActor actor)
        {
            if (actor == null) return false;

            // アバターは各クライアントの GamePlayScene.IsAvatarIndoor で解決する。
            object? gameMain = GetGameMain();
            if (gameMain != null)
            {
                Type gamePlayType = gameMain.GetType();
                // Indoor status for an avatar comes from the scene only when the main object is
                // the scene type that GamePlayScene names. Any other main object, or a non-avatar,
                // is handed to the detector.
                if (gamePlayType.Name == "GamePlayScene")
                {
                    PropertyInfo isAvatarIndoorProperty = gamePlayType.GetProperty(
                        "IsAvatarIndoor",
                        BindingFlags.Public | BindingFlags.Instance
                    );
                    if (isAvatarIndoorProperty != null && actor.AmIAvatar())
                    {
                        object? isAvatarIndoorValue = isAvatarIndoorProperty.GetValue(gameMain);
                        if (isAvatarIndoorValue is bool avatarIndoor)
                        {
                            return avatarIndoor;
                        }
                    }
                }
            }

            // アバター以外は IndoorOutdoorDetector から判定する。
            Mimic.Audio.IndoorOutdoorDetector? detector = actor.GetIndoorOutdoorDetector();
            if (detector != null)
            {
                PropertyInfo isIndoorProperty = detector.GetType().GetProperty(
                    "IsIndoor",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (isIndoorProperty != null)
                {
                    object? isIndoorValue = isIndoorProperty.GetValue(detector);
                    if (isIndoorValue is bool indoor)
                    {
                        return indoor;
                    }
                }
            }

            // Any actor whose state cannot be determined is treated as outdoors.
            return false;
        }
        
        // 現在のCurrentCurrencyを取得
        public static int GetCurrentCurrency()
        {
            object? pdata = GetPData();
            if (pdata == null) return 0;
            
            Type pdataType = pdata.GetType();
            object? gameMain = null;
            
            // GameMainを取得
            PropertyInfo mainProperty = pdataType.GetProperty(
                "main",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
            );
            if (mainProperty != null)
            {
                gameMain = mainProperty.GetValue(pdata);
            }
            else
            {
                FieldInfo mainField = pdataType.GetField(
                    "main",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                );
                if (mainField != null)
                {
                    gameMain = mainField.GetValue(pdata);
                }
            }
            
            if (gameMain == null) return 0;
            
            PropertyInfo currentCurrencyProperty = gameMain.GetType().GetProperty(
                "CurrentCurrency",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (currentCurrencyProperty == null) return 0;
            
            object? currencyValue = currentCurrencyProperty.GetValue(gameMain);
            // Only a boxed int is accepted; any other numeric type reads as zero currency.
            if (currencyValue is int currency)
            {
                return currency;
            }
            return 0;
        }
        
        // GameMainを取得
        public static object? GetGameMain()
        {
            object? pdata = GetPData();
            if (pdata == null) return null;
            
            Type pdataType = pdata.GetType();
            PropertyInfo mainProperty = pdataType.GetProperty(
                "main",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
            );
            if (mainProperty != null)
            {
                return mainProperty.GetValue(pdata);
            }
            else
            {
                FieldInfo mainField = pdataType.GetField(
                    "main",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                );
                if (mainField != null)
                {
                    return mainField.GetValue(pdata);
                }
            }
            return null;
        }
        
        // TPポジションを取得（GetTeleporterPositions）
        public static List<Vector3> GetTeleporterPositions(bool isIndoor)
        {
            object? gameMain = GetGameMain();
            // Returns null when the main object or the method is missing, but an empty list when
            // the method returns something other than a List<Vector3>. Callers must handle both.
            if (gameMain == null) return null;
            
            MethodInfo getTeleporterPositionsMethod = gameMain.GetType().GetMethod(
                "GetTeleporterPositions",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (getTeleporterPositionsMethod == null) return null;
            
            return getTeleporterPositionsMethod.Invoke(gameMain, new object[] { isIndoor }) as List<Vector3> ?? new List<Vector3>();
        }
        
        // DataManagerを取得
        public static object? GetDataManager()
        {
            Hub hub = GetHub();
            if (hub == null) return null;
            
            PropertyInfo datamanProperty = typeof(Hub).GetProperty(
                "dataman",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
            if (datamanProperty == null)
            {
                return null;
            }
            
            return datamanProperty.GetValue(hub);
        }
        
        // ゲーム状態の共通チェック（LocalPlayer存在かつ非死亡かを確認）
        public static bool IsGamePlayable()
        {
            try
            {
                object? pdata = GetPData();
                if (pdata == null)
                {
                    PriroTiaMod.Instance!.Logger.Msg("IsGamePlayable: pdata is null");
                    return false;
                }
                
                // pdataのGameMainプロパティを確認
                Type pdataType = pdata.GetType();
                object? gameMain = null;
                
                PropertyInfo mainProperty = pdataType.GetProperty(
                    "main",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                );
                if (mainProperty != null)
                {
                    gameMain = mainProperty.GetValue(pdata);
                }
                else
                {
                    FieldInfo mainField = pdataType.GetField(
                        "main",
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                    );
                    if (mainField != null)
                    {
                        gameMain = mainField.GetValue(pdata);
                    }
                }
                
                // Listing the public members in the log helps find the renamed member when the
                // main object cannot be found.
                if (gameMain == null)
                {
                    // GameMainが見つからない場合はリフレクションで全プロパティを確認
                    var allProperties = pdataType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    var allFields = pdataType.GetFields(BindingFlags.Public | BindingFlags.Instance);
                    PriroTiaMod.Instance!.Logger.Msg($"IsGamePlayable: main not found. Properties: {string.Join(", ", allProperties.Select(p => p.Name).ToList())}, Fields: {string.Join(", ", allFields.Select(f => f.Name).ToList())}");
                    return false;
                }
                
                ProtoActor? localPlayer = GetLocalPlayer();
                if (localPlayer == null)
                {
                    PriroTiaMod.Instance!.Logger.Msg("IsGamePlayable: localPlayer is null");
                    return false;
                }
                
                if (localPlayer.dead)
                {
                    PriroTiaMod.Instance!.Logger.Msg("IsGamePlayable: localPlayer is dead");
                    return false;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // Every exception reports "not playable", so a reflection failure here blocks
                // effects and does not crash the caller.
                PriroTiaMod.Instance!.Logger.Error($"IsGamePlayable error: {ex}");
                return false;
            }
        }
    }
}
