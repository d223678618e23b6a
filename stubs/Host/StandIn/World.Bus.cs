/*
 * Stand-in for the loaded world of the Photon-networked game that BepinControl's message bus
 * serves: a single-player game with its network manager, the local player's avatar (health, voice
 * chat, death head), an active extraction point with a haul goal, two valuables (one beside the
 * player, one ten units away), the upgrade manager, the mission text, the player controller and
 * the chat; the survival game's routed RPCs. StartSession turns it into a Photon session with a
 * second player, the local game its host or that player's client; EndSession ends it.
 */
using Photon.Pun;
using UnityEngine;
using PhotonPlayer = Photon.Realtime.Player;

namespace StandIn
{
    public static partial class World
    {
        /// <summary>The avatars of actor 1 (the local player) and, in a session, actor 2.</summary>
        public static PlayerAvatar[] Avatars = [];

        private static void LoadBus()
        {
            PhotonNetwork.LeaveRoom();
            Resources.prefabs.Clear();
            ZRoutedRpc.instance = new ZRoutedRpc();
            GameManager.instance = new GameObject("GameManager").AddComponent<GameManager>();
            new GameObject("NetworkManager").AddComponent<NetworkManager>();
            GameDirector.instance = new GameObject("GameDirector").AddComponent<GameDirector>();
            Avatars = [NewAvatar(1, Vector3.zero)];
            var extraction = new GameObject("Extraction Point").AddComponent<ExtractionPoint>();
            extraction.currentState = ExtractionPoint.State.Active;
            extraction.haulGoal = 1000;
            extraction.transform.position = new Vector3(30, 0, 0);
            NewValuable("Valuable Vase", new Vector3(2, 0, 0));
            NewValuable("Valuable Clock", new Vector3(10, 0, 0));
            new GameObject("PunManager").AddComponent<PunManager>();
            new GameObject("MissionUI").AddComponent<MissionUI>();
            new GameObject("PlayerController").AddComponent<PlayerController>();
            ChatManager.instance = new GameObject("ChatManager").AddComponent<ChatManager>();
        }

        private static PlayerAvatar NewAvatar(int actor, Vector3 position)
        {
            var go = new GameObject("Player " + actor);
            go.transform.position = position;
            go.AddComponent<PhotonView>().Owner = new PhotonPlayer { ActorNumber = actor, NickName = "player" + actor };
            go.AddComponent<PlayerHealth>();
            var avatar = go.AddComponent<PlayerAvatar>();
            avatar.playerName = "player" + actor;
            avatar.steamID = "7656119800000000" + actor;
            avatar.voiceChat = go.AddComponent<PlayerVoiceChat>();
            var head = new GameObject("Death Head " + actor);
            head.AddComponent<PhysGrabObject>();
            avatar.playerDeathHead = head.AddComponent<PlayerDeathHead>();
            GameDirector.instance.PlayerList.Add(avatar);
            return avatar;
        }

        private static void NewValuable(string name, Vector3 position)
        {
            var go = new GameObject(name) { tag = "Phys Grab Object" };
            go.transform.position = position;
            go.AddComponent<Collider>();
            go.AddComponent<PhysGrabObjectImpactDetector>();
        }

        /// <summary>A Photon session of actors 1 (local) and 2 beside it; the host is actor 1 or 2.</summary>
        public static void StartSession(int master)
        {
            Avatars = [Avatars[0], NewAvatar(2, new Vector3(0, 0, 20))];
            GameManager.instance.multiplayer = true;
            PhotonNetwork.JoinRoom(Avatars[0].GetComponent<PhotonView>().Owner, master, Avatars[1].GetComponent<PhotonView>().Owner);
        }

        public static void EndSession()
        {
            PhotonNetwork.LeaveRoom();
            GameManager.instance.multiplayer = false;
            GameDirector.instance.PlayerList.Remove(Avatars[1]);
            UnityEngine.Object.Destroy(Avatars[1].playerDeathHead.gameObject);
            UnityEngine.Object.Destroy(Avatars[1].gameObject);
            Avatars = [Avatars[0]];
        }
    }
}
