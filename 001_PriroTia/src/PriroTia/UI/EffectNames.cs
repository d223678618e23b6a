using System;
using System.Collections.Generic;

namespace PriroTia.UI
{
    /// <summary>
    /// Turns a raw effect code as the viewer typed it into something readable.
    /// Known codes come from a table; unknown ones are spaced out.
    /// </summary>
    public static class EffectNames
    {
        /// <summary>
        /// Lookup ignores case, so "GIVECASH_1000" finds "Give Cash". Keys must therefore be unique
        /// ignoring case. Two keys that differ only by case make this initializer throw, and the
        /// class then fails to load on first use. A code with a numeric suffix matches only with
        /// that exact suffix. "giveCash_500" is not in the table and falls through to the
        /// spaced-out form "Give Cash 500".
        /// </summary>
        private static readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase)
        {
            // Top-level effects
            ["giveCash_1000"] = "Give Cash",
            ["takeCash_1000"] = "Take Cash",
            ["playerHeal"] = "Player Heal",
            ["playerHurt"] = "Player Hurt",
            ["playerKill"] = "Player Kill",
            ["playerRevive"] = "Player Revive",
            ["drugNPC"] = "Drug Random NPC",
            ["clearWanted"] = "Clear Wanted",
            ["lowerWanted"] = "Lower Wanted",
            ["raiseWanted"] = "Raise Wanted",
            ["playerArrest"] = "Arrest Player",
            ["spawnPolice"] = "Spawn Police",
            ["setLawIntensity_0"] = "Intense Law 0",
            ["setLawIntensity_10"] = "Intense Law 10",
            ["setTime_0700"] = "Set Time to Dawn",
            ["setTime_1200"] = "Set Time to Noon",
            ["setTime_2000"] = "Set Time to Dusk",
            ["moonJump"] = "Moon Jump",
            ["heavyGravity"] = "Heavy Gravity",
            ["speedUp"] = "Speed Up",
            ["speedDown"] = "Slow Down",
            ["freezePlayer"] = "Freeze Player",
            ["noJump"] = "No Jumping",
            ["forceSprint"] = "Force Sprint",
            ["noSprint"] = "No Sprinting",
            ["playerTiny"] = "Tiny Player",
            ["playerGiant"] = "Giant Player",
            ["flipScreen"] = "Flip Screen",
            ["tunnelVision"] = "Tunnel Vision",
            ["fishEye"] = "Fish Eye",
            ["playerInvisible"] = "Invisible Player",
            ["spawnTrash"] = "Spawn Trash",

            // Teleport
            ["teleport_rv"] = "Teleport RV",
            ["teleport_townhall"] = "Teleport Townhall",
            ["teleport_motel"] = "Teleport Motel",
            ["teleport_barn"] = "Teleport Barn",
            ["teleport_docks"] = "Teleport Docks",
            ["teleport_laundromat"] = "Teleport Laundromat",
            ["teleport_postoffice"] = "Teleport Post Office",
            ["teleport_bungalow"] = "Teleport Bungalow",

            // Give item
            ["giveItem_cheapskateboard"] = "Cheap Skateboard",
            ["giveItem_cruiser"] = "Cruiser",
            ["giveItem_goldenskateboard"] = "Golden Skateboard",
            ["giveItem_lightweightskateboard"] = "Lightweight Skateboard",
            ["giveItem_skateboard"] = "Skateboard",

            // Spawn vehicle
            ["spawnVehicle_shitbox"] = "Spawn Shitbox",
            ["spawnVehicle_veeper"] = "Spawn Veeper",
            ["spawnVehicle_bruiser"] = "Spawn Bruiser",
            ["spawnVehicle_dinkler"] = "Spawn Dinkler",
            ["spawnVehicle_hounddog"] = "Spawn Hounddog",
            ["spawnVehicle_cheetah"] = "Spawn Cheetah",

            // Give item: Product
            ["giveItem_granddaddypurple"] = "Granddaddy Purple",
            ["giveItem_greencrack"] = "Green Crack",
            ["giveItem_ogkush"] = "OG Kush",
            ["giveItem_sourdiesel"] = "Sour Diesel",
            ["giveItem_cocaine"] = "Cocaine",
            ["giveItem_meth"] = "Meth",
            ["giveItem_baggie"] = "Baggie",
            ["giveItem_brick"] = "Brick",
            ["giveItem_jar"] = "Jar",

            // Give item: Growing
            ["giveItem_extralonglifesoil"] = "Extra Long Life Soil",
            ["giveItem_fertilizer"] = "Fertilizer",
            ["giveItem_longlifesoil"] = "Long Life Soil",
            ["giveItem_pgr"] = "PGR",
            ["giveItem_soil"] = "Soil",
            ["giveItem_speedgrow"] = "Speed Grow",
            ["giveItem_cocaleaf"] = "Coca Leaf",
            ["giveItem_granddaddypurpleseed"] = "Granddaddy Purple Seed",
            ["giveItem_greencrackseed"] = "Green Crack Seed",
            ["giveItem_ogkushseed"] = "OG Kush Seed",
            ["giveItem_sourdieselseed"] = "Sour Diesel Seed",
            ["giveItem_cocaseed"] = "Coca Seed",

            // Give item: Tools
            ["giveItem_electrictrimmers"] = "Electric Trimmers",
            ["giveItem_flashlight"] = "Flashlight",
            ["giveItem_managementclipboard"] = "Management Clipboard",
            ["giveItem_trashbag"] = "Trash Bag",
            ["giveItem_trashgrabber"] = "Trash Grabber",
            ["giveItem_trimmers"] = "Trimmers",
            ["giveItem_wateringcan"] = "Watering Can",
            ["giveItem_bigsprinkler"] = "Big Sprinkler",
            ["giveItem_soilpourer"] = "Soil Pourer",
            ["giveItem_potsprinkler"] = "Pot Sprinkler",

            // Give item: Weapons
            ["giveItem_baseballbat"] = "Baseball Bat",
            ["giveItem_fryingpan"] = "Frying Pan",
            ["giveItem_m1911"] = "M1911",
            ["giveItem_m1911mag"] = "M1911 Magazine",
            ["giveItem_machete"] = "Machete",
            ["giveItem_revolvercylinder"] = "Revolver Cylinder",
            ["giveItem_revolver"] = "Revolver",

            // Give item: Storage
            ["giveItem_coffeetable"] = "Coffee Table",
            ["giveItem_dumpster"] = "Dumpster",
            ["giveItem_suspensionrack"] = "Suspension Rack",
            ["giveItem_metalsquaretable"] = "Metal Square Table",
            ["giveItem_trashcan"] = "Trash Can",
            ["giveItem_bed"] = "Bed",
            ["giveItem_smalltrashcan"] = "Small Trash Can",
            ["giveItem_TV"] = "TV",
            ["giveItem_woodsquaretable"] = "Wood Square Table",

            // Give item: Lamps
            ["giveItem_fullspectrumgrowlight"] = "Full Spectrum Grow Light",
            ["giveItem_halogengrowlight"] = "Halogen Grow Light",
            ["giveItem_ledgrowlight"] = "LED Grow Light",

            // Give item: Medication
            ["giveItem_banana"] = "Banana",
            ["giveItem_cuke"] = "Cuke",
            ["giveItem_donut"] = "Donut",
            ["giveItem_energydrink"] = "Energy Drink",
            ["giveItem_flumedicine"] = "Flu Medicine",
            ["giveItem_chili"] = "Chili",

            // Give item: Pots
            ["giveItem_airpot"] = "Air Pot",
            ["giveItem_plasticpot"] = "Plastic Pot",

            // Give item: Production
            ["giveItem_growtent"] = "Grow Tent",
            ["giveItem_moisturepreservingpot"] = "Moisture Preserving Pot",
            ["giveItem_largestoragerack"] = "Large Storage Rack",
            ["giveItem_mediumstoragerack"] = "Medium Storage Rack",
            ["giveItem_smallstoragerack"] = "Small Storage Rack",
            ["giveItem_brickpress"] = "Brick Press",
            ["giveItem_cauldron"] = "Cauldron",
            ["giveItem_chemistrystation"] = "Chemistry Station",
            ["giveItem_dryingrack"] = "Drying Rack",
            ["giveItem_laboven"] = "Lab Oven",
            ["giveItem_launderingstation"] = "Laundering Station",
            ["giveItem_mixingstation"] = "Mixing Station",
            ["giveItem_mixingstationmk2"] = "Mixing Station MK",
            ["giveItem_packagingstation"] = "Packaging Station",
            ["giveItem_packagingstationmk2"] = "Packaging Station MK",

            // Give item: Chemicals
            ["giveItem_acid"] = "Acid",
            ["giveItem_addy"] = "Addy",
            ["giveItem_battery"] = "Battery",
            ["giveItem_gasoline"] = "Gasoline",
            ["giveItem_horsesemen"] = "Horse Semen",
            ["giveItem_motoroil"] = "Motor Oil",
            ["giveItem_mouthwash"] = "Mouthwash",
            ["giveItem_paracetamol"] = "Paracetamol",
            ["giveItem_viagra"] = "Viagra",
            ["giveItem_floorlamp"] = "Floor Lamp",
            ["giveItem_displaycabinet"] = "Display Cabinet",
            ["giveItem_filingcabinet"] = "Filing Cabinet",

            // Give item: Pants
            ["giveItem_cargopants"] = "Cargo Pants",
            ["giveItem_jeans"] = "Jeans",
            ["giveItem_jorts"] = "Jorts",
            ["giveItem_longskirt"] = "Long Skirt",
            ["giveItem_overalls"] = "Overalls",
            ["giveItem_skirt"] = "Skirt",

            // Give item: Glasses
            ["giveItem_legendsunglasses"] = "Legend Sunglasses",
            ["giveItem_rectangleframeglasses"] = "Rectangle Frame Glasses",
            ["giveItem_smallroundglasses"] = "Small Round Glasses",
            ["giveItem_speeddealershades"] = "Speed Dealer Shades",

            // Give item: Shoes
            ["giveItem_combatboots"] = "Combat Boots",
            ["giveItem_dressshoes"] = "Dress Shoes",
            ["giveItem_flats"] = "Flats",
            ["giveItem_sandals"] = "Sandals",
            ["giveItem_sneakers"] = "Sneakers",

            // Give item: Gloves
            ["giveItem_fingerlessgloves"] = "Fingerless Gloves",
            ["giveItem_gloves"] = "Gloves",

            // Give item: Hats
            ["giveItem_buckethat"] = "Bucket Hat",
            ["giveItem_cap"] = "Cap",
            ["giveItem_chefhat"] = "Chef Hat",
            ["giveItem_cowboyhat"] = "Cowboy Hat",
            ["giveItem_flatcap"] = "Flat Cap",
            ["giveItem_porkpiehat"] = "Porkpie Hat",
            ["giveItem_saucepan"] = "Saucepan",

            // Give item: Jackets
            ["giveItem_apron"] = "Apron",
            ["giveItem_blazer"] = "Blazer",
            ["giveItem_collarjacket"] = "Collar Jacket",
            ["giveItem_tacticalvest"] = "Tactical Vest",
            ["giveItem_vest"] = "Vest",

            // Give item: Shirts
            ["giveItem_buttonup"] = "Button Up",
            ["giveItem_rolledbuttonup"] = "Rolled Button Up",
            ["giveItem_flannelshirt"] = "Flannel Shirt",
            ["giveItem_tshirt"] = "T-Shirt",
            ["giveItem_vneck"] = "V-Neck",

            // Give item: Other
            ["giveItem_belt"] = "Belt",
            ["giveItem_chateaulapeepee"] = "Chateau Lapeepee",
            ["giveItem_goldbar"] = "Gold Bar",
            ["giveItem_oldmanjimmys"] = "Old Man Jimmys",
            ["giveItem_cocainebase"] = "Cocaine Base",
            ["giveItem_iodine"] = "Iodine",
            ["giveItem_liquidbabyblue"] = "Liquid Baby Blue",
            ["giveItem_liquidbikercrank"] = "Liquid Biker Crank",
            ["giveItem_liquidglass"] = "Liquid Glass",
            ["giveItem_liquidmeth"] = "Liquid Meth",
            ["giveItem_megabean"] = "Mega Bean",
            ["giveItem_phosphorus"] = "Phosphorus",
            ["giveItem_babyblue"] = "Baby Blue",
            ["giveItem_bikercrank"] = "Biker Crank",
            ["giveItem_glass"] = "Glass",
            ["giveItem_testweed"] = "Test Weed",

            // Player: Drugs Effect
            ["player_Spicy"] = "Player Spicy",
            ["player_AntiGravity"] = "Player Anti-Gravity",
            ["player_Athletic"] = "Player Athletic",
            ["player_Balding"] = "Player Balding",
            ["player_BrightEyed"] = "Player Bright-Eyed",
            ["player_Calming"] = "Player Calming",
            ["player_CalorieDense"] = "Player Calorie Dense",
            ["player_Cyclopean"] = "Player Cyclopean",
            ["player_Disorienting"] = "Player Disorienting",
            ["player_Electrifying"] = "Player Electrifying",
            ["player_Energizing"] = "Player Energizing",
            ["player_Euphoric"] = "Player Euphoric",
            ["player_Explosive"] = "Player Explosive",
            ["player_Focused"] = "Player Focused",
            ["player_Foggy"] = "Player Foggy",
            ["player_Gingeritis"] = "Player Gingeritis",
            ["player_Glowie"] = "Player Glowie",
            ["player_Jennerising"] = "Player Jennerising",
            ["player_Laxative"] = "Player Laxative",
            ["player_Lethal"] = "Player Lethal",
            ["player_LongFaced"] = "Player Long-Faced",
            ["player_Munchies"] = "Player Munchies",
            ["player_Paranoia"] = "Player Paranoia",
            ["player_Property"] = "Player Property",
            ["player_Refreshing"] = "Player Refreshing",
            ["player_Schizophrenic"] = "Player Schizophrenic",
            ["player_Sedating"] = "Player Sedating",
            ["player_Seizure"] = "Player Seizure",
            ["player_Shrinking"] = "Player Shrinking",
            ["player_Slippery"] = "Player Slippery",
            ["player_Smelly"] = "Player Smelly",
            ["player_Sneaky"] = "Player Sneaky",
            ["player_ThoughtProvoking"] = "Player Thought-Provoking",
            ["player_Toxic"] = "Player Toxic",
            ["player_TropicThunder"] = "Player Tropic Thunder",
            ["player_Zombifying"] = "Player Zombifying",
        };

        /// <summary>
        /// The display name for an effect code, falling back to a camel-case
        /// space-out ("giveMoney" reads as "Give Money" even without a table
        /// entry).
        /// </summary>
        public static string Pretty(string code)
        {
            // Null, empty and whitespace-only codes all give "Effect". This also keeps a null key
            // away from TryGetValue, which throws on null.
            if (string.IsNullOrWhiteSpace(code))
                return "Effect";

            if (Names.TryGetValue(code, out var name))
                return name;

            // The extra 4 is only a starting capacity for a few inserted spaces. The builder grows
            // if more are needed.
            var words = new System.Text.StringBuilder(code.Length + 4);
            bool firstChar = true;
            foreach (var ch in code)
            {
                // Each dash or underscore becomes one space, and the character after it is
                // capitalised: "giveItem_foo-bar" becomes "Give Item Foo Bar". Repeated or leading
                // separators keep every space, so "a__b" gives "A  B" and "_x" gives " X".
                if (ch == '-' || ch == '_')
                {
                    words.Append(' ');
                    firstChar = true;
                    continue;
                }

                // Every uppercase letter after the first starts a new word, so a run of capitals
                // splits letter by letter: "playerTV" gives "Player T V". Digits never start a
                // word on their own: "level2" stays "Level2".
                if (!firstChar && char.IsUpper(ch))
                    words.Append(' ');

                // ToUpperInvariant keeps the result the same whatever culture the machine runs
                // under.
                words.Append(firstChar ? char.ToUpperInvariant(ch) : ch);
                firstChar = false;
            }

            return words.ToString();
        }
    }
}
