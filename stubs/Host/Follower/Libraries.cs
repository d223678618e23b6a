/*
 * Stand-in for the libraries the FollowerBrain game's code uses: the Spine skeleton runtime
 * (skins, skeletons, animation states, the skeleton component), the game's UI (menus, bars,
 * notifications; namespace Lamb.UI), its audio manager (RoboRyanTron.Unite2017.Audio) and the
 * namespaces the files import without calling into them (FMOD, UnityEngine.Playables).
 */
using UnityEngine;

namespace Spine
{
    public partial class Skin(string name)
    {
        public string Name = name;
    }

    public partial class SkeletonData
    {
        public List<Skin> Skins = new();

        public Skin FindSkin(string name) => Skins.Find(s => s.Name == name);
    }

    public partial class Skeleton
    {
        public SkeletonData Data = new();
        public Skin Skin;
        public Color Color = Color.white;
        public bool SlotsAtSetupPose;

        public void SetSkin(Skin skin) => (Skin, SlotsAtSetupPose) = (skin, false);
        public void SetSlotsToSetupPose() => SlotsAtSetupPose = true;
        public void SetColor(Color color) => Color = color;
    }

    public partial class AnimationState
    {
        /// <summary>The animation playing on each track.</summary>
        public readonly Dictionary<int, string> Tracks = new();

        public void SetAnimation(int trackIndex, string animationName, bool loop) => Tracks[trackIndex] = animationName;
    }
}

namespace Spine.Unity
{
    public partial class SkeletonAnimation : MonoBehaviour
    {
        public Skeleton Skeleton = new();
        public Spine.AnimationState AnimationState = new();
    }
}

namespace Lamb.UI
{
    public partial class UIMenuBase : MonoBehaviour { }

    public partial class NotificationBase
    {
        public enum Flair { None, Positive, Negative }
    }

    public partial class NotificationData(string text, float delay, int followerId, NotificationBase.Flair flair)
    {
        public string Text = text;
        public NotificationBase.Flair Flair = flair;
    }

    public partial class BarController
    {
        public float Size;
        public NotificationData Notification;

        public void SetBarSize(float size, bool animate, bool force, NotificationData notification) => (Size, Notification) = (size, notification);
    }

    public partial class NotificationFollower
    {
        public enum Animation { Positive, Ill }
    }

    public partial class NotificationCentre : MonoBehaviour
    {
        public enum NotificationType { GotSick, CureIll }

        public static NotificationCentre Instance;
        public readonly List<(NotificationType type, int followerId)> Played = new();

        private void Awake() => Instance = this;

        public void PlayFollowerNotification(NotificationType type, FollowerInfo info, NotificationFollower.Animation animation) => Played.Add((type, info.ID));
    }
}

namespace RoboRyanTron.Unite2017.Audio
{
    /// <summary>Not global: the `Last.*` effects call another AudioManager.</summary>
    public partial class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance;
        public readonly List<string> Played = new();

        private void Awake() => Instance = this;

        public void PlayOneShot(string soundPath, Vector3 position) => Played.Add(soundPath);
    }
}

namespace FMOD
{
    /// <summary>The sound library's result codes; the files import the namespace and call nothing in it.</summary>
    public enum RESULT { OK }
}

namespace UnityEngine.Playables
{
    /// <summary>The engine's timeline player; the files import the namespace and call nothing in it.</summary>
    public partial class PlayableDirector : Behaviour { }
}
