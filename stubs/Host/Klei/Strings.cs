/*
 * Stand-in for the colony game's text tables (namespace STRINGS): the few texts the effects show
 * or hand on, in plain words of this stand-in.
 */
namespace STRINGS
{
    public static partial class DUPLICANTS
    {
        public static partial class STATUSITEMS
        {
            public static partial class RADIATIONVOMITING
            {
                public static string NOTIFICATION_NAME = "Vomiting";
                public static string NOTIFICATION_TOOLTIP = "These colonists are vomiting:\n";
            }
        }
    }

    public static partial class BUILDINGS
    {
        public static partial class DAMAGESOURCES
        {
            public static string COMET = "Comet";
        }
    }

    public static partial class UI
    {
        public static partial class GAMEOBJECTEFFECTS
        {
            public static partial class DAMAGE_POPS
            {
                public static string COMET = "Comet damage";
            }
        }
    }

    public static partial class MISC
    {
        public static partial class TAGS { }
    }
}
