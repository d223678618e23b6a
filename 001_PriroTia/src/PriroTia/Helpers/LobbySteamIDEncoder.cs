using System;

namespace PriroTia.Helpers
{
    /// <summary>
    /// Offsets lobby SteamIDs by the local player's SteamID.
    /// </summary>
    public static class LobbySteamIDEncoder
    {
        /// <summary>
        /// Encodes a lobby SteamID by adding the local SteamID to it.
        /// </summary>
        /// <param name="targetSteamID">The SteamID to encode</param>
        /// <param name="localSteamID">The local player's SteamID to add</param>
        /// <returns>String representation of the encoded SteamID</returns>
        public static string Encode(ulong targetSteamID, ulong localSteamID)
        {
            // checked makes a sum past ulong.MaxValue throw OverflowException instead of wrapping,
            // so every encoded value decodes back by subtraction. Example: 5 + 100 gives "105".
            return checked(localSteamID + targetSteamID).ToString();
        }

        /// <summary>
        /// Encodes a lobby SteamID from string by adding the local SteamID to it.
        /// </summary>
        /// <param name="targetSteamID">The SteamID to encode as string</param>
        /// <param name="localSteamID">The local player's SteamID to add</param>
        /// <returns>String representation of the encoded SteamID</returns>
        public static string Encode(string targetSteamID, ulong localSteamID)
        {
            // Null or empty input throws here, unlike the Decode methods, which log and return
            // null or false.
            if (string.IsNullOrEmpty(targetSteamID))
            {
                throw new ArgumentException("Target SteamID cannot be null or empty", nameof(targetSteamID));
            }

            // TryParse rejects signs, decimals and values above ulong.MaxValue, and each of these
            // becomes an ArgumentException.
            if (!ulong.TryParse(targetSteamID, out ulong targetSteamIDLong))
            {
                throw new ArgumentException($"Target SteamID '{targetSteamID}' is not a valid number", nameof(targetSteamID));
            }

            return Encode(targetSteamIDLong, localSteamID);
        }

        /// <summary>
        /// Decodes a lobby SteamID by subtracting the local SteamID from it.
        /// </summary>
        /// <param name="encoded">The encoded SteamID string</param>
        /// <param name="localSteamID">The local player's SteamID to subtract</param>
        /// <param name="logger">Optional logger for error logging</param>
        /// <returns>The decoded SteamID as string, or null if decoding fails</returns>
        public static string? DecodeSteamID(string encoded, ulong? localSteamID = null, BepInEx.Logging.ManualLogSource? logger = null)
        {
            if (string.IsNullOrEmpty(encoded))
            {
                logger?.Error("LobbySteamIDEncoder.DecodeSteamID: Encoded string is null or empty");
                return null;
            }

            // Without the local id nothing can be subtracted, so decoding fails rather than
            // guessing.
            if (!localSteamID.HasValue)
            {
                logger?.Error("LobbySteamIDEncoder.DecodeSteamID: Local Steam ID is required for decoding");
                return null;
            }

            if (!ulong.TryParse(encoded, out ulong combinedValue))
            {
                logger?.Error($"LobbySteamIDEncoder.DecodeSteamID: Failed to parse combined value '{encoded}' as a number");
                return null;
            }

            ulong localSteamIDLong = localSteamID.Value;

            // A value below the local id could not have come from Encode, and subtracting would
            // underflow, so it is rejected before the checked subtraction.
            if (combinedValue < localSteamIDLong)
            {
                logger?.Error($"LobbySteamIDEncoder.DecodeSteamID: Combined value {combinedValue} is less than local Steam ID {localSteamIDLong}, cannot decode");
                return null;
            }

            ulong decoded = checked(combinedValue - localSteamIDLong);
            return decoded.ToString();
        }

        /// <summary>
        /// Decodes a lobby SteamID by subtracting the local SteamID from it.
        /// </summary>
        /// <param name="encoded">The encoded SteamID string</param>
        /// <param name="steamID">The decoded Steam ID as string, or null if decoding fails</param>
        /// <param name="localSteamID">The local player's Steam ID to subtract</param>
        /// <param name="logger">Optional logger for error logging</param>
        /// <returns>True if decoding succeeded</returns>
        public static bool Decode(string encoded, out string steamID, ulong localSteamID, BepInEx.Logging.ManualLogSource? logger = null)
        {
            // The out value must be assigned on every path; it stays null whenever false is
            // returned.
            steamID = null!;

            if (string.IsNullOrEmpty(encoded))
            {
                logger?.Error("LobbySteamIDEncoder.Decode: Encoded string is null or empty");
                return false;
            }

            if (!ulong.TryParse(encoded, out ulong combinedValue))
            {
                logger?.Error($"LobbySteamIDEncoder.Decode: Failed to parse combined value '{encoded}' as a number");
                return false;
            }

            // Same underflow guard as DecodeSteamID. Example: encoded "105" with local id 100
            // gives "5", while "99" fails.
            if (combinedValue < localSteamID)
            {
                logger?.Error($"LobbySteamIDEncoder.Decode: Combined value {combinedValue} is less than local Steam ID {localSteamID}, cannot decode");
                return false;
            }

            steamID = checked(combinedValue - localSteamID).ToString();
            return true;
        }

        /// <summary>
        /// Extracts and decodes a SteamID from an effect code.
        /// This method extracts the last part of the effect code and decodes it using the local SteamID.
        /// </summary>
        /// <param name="effectCode">The effect code containing the encoded SteamID</param>
        /// <param name="localSteamID">The local player's SteamID for decoding</param>
        /// <param name="logger">Optional logger for error logging</param>
        /// <returns>The decoded SteamID as string, or null if decoding fails</returns>
        public static string? ExtractSteamIDFromEffectCode(string effectCode, ulong? localSteamID = null, BepInEx.Logging.ManualLogSource? logger = null)
        {
            if (string.IsNullOrEmpty(effectCode))
            {
                logger?.Error("LobbySteamIDEncoder.ExtractSteamIDFromEffectCode: Effect code is null or empty");
                return null;
            }

            if (!localSteamID.HasValue)
            {
                logger?.Error("LobbySteamIDEncoder.ExtractSteamIDFromEffectCode: Local Steam ID is required for decoding");
                return null;
            }

            // Extract the last part of the effect code (the encoded SteamID)
            string[] parts = effectCode.Split('_');
            // Only the segment after the last underscore is decoded, so prefixes may themselves
            // contain underscores. Example: "a_b_105" decodes "105".
            if (parts.Length < 2)
            {
                logger?.Error($"LobbySteamIDEncoder.ExtractSteamIDFromEffectCode: Effect code has less than 2 parts: '{effectCode}'");
                return null;
            }

            string encodedSteamID = parts[parts.Length - 1];
            return DecodeSteamID(encodedSteamID, localSteamID, logger);
        }
    }
}
