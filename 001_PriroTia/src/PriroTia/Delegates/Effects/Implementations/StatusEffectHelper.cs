using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;

namespace PriroTia.Delegates.Effects.Implementations
{
    public static class StatusEffectHelper
    {
        private static readonly HashSet<string> _loggedMissingCC =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Alternative spellings seen in game data (canonical name -> variants to also try).
        private static readonly Dictionary<string, string[]> CCTypeNameVariants = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "ElectricShock", new[] { "ElectricShock", "Electric_Shock" } },
            { "Knockback", new[] { "Knockback" } },
            { "Knockdown", new[] { "Knockdown" } },
            { "Ringing", new[] { "Ringing" } },
            { "Silence", new[] { "Silence" } },
            { "Stun", new[] { "Stun", "S4turn" } },
            { "ChangeVoice", new[] { "ChangeVoice", "Change_Voice" } },
            { "VoiceAmplification", new[] { "VoiceAmplification", "Voice_Amplification" } },
            { "VoiceVibration", new[] { "VoiceVibration", "Voice_Vibration" } },
            { "Bind", new[] { "Bind" } },
        };
    private static bool _dumpedCCTypesOnce;
    /// <summary>
    /// One-time dump of all CCTypes present in AbnormalDict ElementList (for discovering p.elements[*].CCType names in game data).
    /// </summary>
    public static void DumpAllAbnormalCCTypesOnce(BepInEx.Logging.ManualLogSource logger)
    {
        // A null logger returns without setting the flag, so a later call with a logger still
        // performs the dump.
        if (_dumpedCCTypesOnce || logger == null) return;
        // The flag is set before the work runs, so a dump that fails or finds no data is never
        // retried.
        _dumpedCCTypesOnce = true;
        try
        {
            var dm = GetExcelDataManager();
            if (dm == null) return;
            var dictProp = dm.GetType().GetProperty("AbnormalDict", BindingFlags.Public | BindingFlags.Instance);
            var dict = dictProp?.GetValue(dm);
            if (dict == null) return;
            var valuesProp = dict.GetType().GetProperty("Values");
            if (valuesProp == null) return;
            if (!(valuesProp.GetValue(dict) is System.Collections.IEnumerable templates)) return;
            var ccElementInfoType = Type.GetType("CCElementInfo, Assembly-CSharp");
            if (ccElementInfoType == null) return;
            var ccTypeProp = ccElementInfoType.GetProperty("CCType");
            if (ccTypeProp == null) return;
            logger.Msg("[StatusEffectHelper] Available CC types in game data (MasterID, CCType):");
            foreach (var template in templates)
            {
                if (template == null) continue;
                var masterIdProp = template.GetType().GetProperty("MasterID");
                if (masterIdProp == null) continue;
                // Unboxing cast; throws InvalidCastException if MasterID is not an int, which ends
                // the whole dump through the catch below.
                int masterId = (int)masterIdProp.GetValue(template);
                var elementListGenericProp = template.GetType().GetProperty("ElementList");
                if (elementListGenericProp == null) continue;
                var elementListGeneric = elementListGenericProp.GetValue(template);
                if (elementListGeneric == null) continue;
                var genValuesProp = elementListGeneric.GetType().GetProperty("Values");
                if (genValuesProp == null) continue;
                if (!(genValuesProp.GetValue(elementListGeneric) is System.Collections.IEnumerable elements)) continue;
                foreach (var element in elements)
                {
                    // Exact type comparison: subclasses of CCElementInfo are skipped, not just
                    // unrelated element types.
                    if (element == null || element.GetType() != ccElementInfoType) continue;
                    var ccTypeValue = ccTypeProp.GetValue(element);
                    string ccTypeStr = ccTypeValue?.ToString() ?? "(null)";
                    logger.Msg($"[StatusEffectHelper]   MasterID={masterId} CCType={ccTypeStr}");
                }
            }
        }
        catch (Exception e)
        {
            logger.Warning("[StatusEffectHelper] DumpAllAbnormalCCTypesOnce error: " + e.Message);
        }
    }

        /// <summary>
        /// Walks Hub -&gt; non-public dataman -&gt; ExcelDataManager by reflection; returns null at
        /// the first missing link instead of throwing.
        /// </summary>
        private static object GetExcelDataManager()
        {
            Hub hub = GameHelpers.GetHub();
            if (hub == null) return null;
            var datamanProp = typeof(Hub).GetProperty("dataman", BindingFlags.NonPublic | BindingFlags.Instance);
            if (datamanProp == null) return null;
            var dataman = datamanProp.GetValue(hub);
            if (dataman == null) return null;
            var excelProp = dataman.GetType().GetProperty("ExcelDataManager", BindingFlags.Public | BindingFlags.Instance);
            if (excelProp == null) return null;
            return excelProp.GetValue(dataman);
        }

        /// <summary>
        /// Returns null both when nothing matches and on any exception, so the caller cannot tell
        /// the two apart and falls back to AddCC in both cases.
        /// </summary>
        private static int? FindAbnormalMasterIDForCCType(object ccTypeValue, string ccTypeName, BepInEx.Logging.ManualLogSource logger)
        {
            try
            {
                var dm = GetExcelDataManager();
                if (dm == null)
                {
                    logger.Error("StatusEffectHelper: ExcelDataManager is null");
                    return null;
                }

                var dictProp = dm.GetType().GetProperty("AbnormalDict", BindingFlags.Public | BindingFlags.Instance);
                if (dictProp == null)
                {
                    logger.Error("StatusEffectHelper: AbnormalDict property not found");
                    return null;
                }

                var dict = dictProp.GetValue(dm);
                if (dict == null)
                {
                    logger.Error("StatusEffectHelper: AbnormalDict is null");
                    return null;
                }

                var valuesProp = dict.GetType().GetProperty("Values");
                if (valuesProp == null)
                {
                    logger.Error("StatusEffectHelper: Values property not found on AbnormalDict");
                    return null;
                }

                if (!(valuesProp.GetValue(dict) is System.Collections.IEnumerable templates))
                {
                    logger.Error("StatusEffectHelper: Could not get Values from AbnormalDict");
                    return null;
                }

                var ccElementInfoType = Type.GetType("CCElementInfo, Assembly-CSharp");
                if (ccElementInfoType == null)
                {
                    logger.Error("StatusEffectHelper: CCElementInfo type not found");
                    return null;
                }

                var ccTypeProp = ccElementInfoType.GetProperty("CCType");
                if (ccTypeProp == null)
                    return null;

                // The requested name comes first and variants are appended only when not already
                // present ignoring case, so "Stun" yields ["Stun", "S4turn"] with no duplicate
                // entry.
                var namesToTry = new List<string> { ccTypeName };
                if (CCTypeNameVariants.TryGetValue(ccTypeName, out var variants))
                {
                    foreach (var variant in variants)
                    {
                        bool alreadyListed = false;
                        foreach (var name in namesToTry)
                        {
                            if (string.Equals(name, variant, StringComparison.OrdinalIgnoreCase))
                            {
                                alreadyListed = true;
                                break;
                            }
                        }
                        if (!alreadyListed)
                            namesToTry.Add(variant);
                    }
                }

                // Returns the MasterID of the first template whose ElementList holds a
                // CCElementInfo of the wanted type; if several templates carry the same CCType,
                // dictionary enumeration order decides which one wins.
                foreach (var template in templates)
                {
                    if (template == null) continue;
                    var elementListGenericProp = template.GetType().GetProperty("ElementList");
                    if (elementListGenericProp == null) continue;
                    var elementListGeneric = elementListGenericProp.GetValue(template);
                    if (elementListGeneric == null) continue;
                    var genValuesProp = elementListGeneric.GetType().GetProperty("Values");
                    if (genValuesProp == null) continue;
                    if (!(genValuesProp.GetValue(elementListGeneric) is System.Collections.IEnumerable elements)) continue;
                    foreach (var element in elements)
                    {
                        if (element == null || element.GetType() != ccElementInfoType) continue;
                        var elementCCType = ccTypeProp.GetValue(element);
                        if (elementCCType == null) continue;

                        // A match is accepted either by enum equality with the parsed value or by
                        // a case-insensitive string match against any spelling in namesToTry, so
                        // game data using a variant spelling still resolves.
                        bool matches = elementCCType.Equals(ccTypeValue);
                        if (!matches)
                        {
                            string elementCCTypeStr = elementCCType.ToString();
                            foreach (var name in namesToTry)
                            {
                                if (string.Equals(elementCCTypeStr, name, StringComparison.OrdinalIgnoreCase))
                                {
                                    matches = true;
                                    break;
                                }
                            }
                        }

                        if (!matches) continue;

                        var masterIdProp = template.GetType().GetProperty("MasterID");
                        if (masterIdProp == null) continue;
                        int masterId = (int)masterIdProp.GetValue(template);
                        logger.Msg($"StatusEffectHelper: Found abnormalMasterID {masterId} for CCType '{ccTypeName}'");
                        return masterId;
                    }
                }

                // HashSet.Add returns false for a name already seen, so the warning appears once
                // per CCType name, case-insensitively, for the process lifetime.
                if (_loggedMissingCC.Add(ccTypeName))
                    logger.Warning("StatusEffectHelper: Could not find abnormalMasterID for CCType '" + ccTypeName + "'. Falling back to AddCC (may have no in-game effect).");
                return null;
            }
            catch (Exception e)
            {
                logger.Error($"StatusEffectHelper.FindAbnormalMasterIDForCCType error: {e}");
                return null;
            }
        }

    /// <summary>
    /// Returns true if the status effect was applied successfully.
    /// </summary>
        public static bool ApplyCCEffect(VActor vActor, string ccTypeName, float durationSeconds, int casterObjectID, BepInEx.Logging.ManualLogSource logger)
        {
            try
            {
                if (vActor == null)
                {
                    logger.Error("StatusEffectHelper: VActor is null");
                    return false;
                }

                var acu = vActor.AbnormalControlUnit;
                if (acu == null)
                {
                    logger.Error("StatusEffectHelper: AbnormalController is null");
                    return false;
                }

                var ccTypeEnum = Type.GetType("Bifrost.ConstEnum.CCType, Assembly-CSharp");
                if (ccTypeEnum == null)
                {
                    logger.Error("StatusEffectHelper: CCType enum not found");
                    return false;
                }

                // Enum.Parse is case-sensitive here and throws ArgumentException for a name the
                // CCType enum lacks, so the null check below never fires; a bad name ends in the
                // outer catch and returns false.
                var ccTypeEnumValue = Enum.Parse(ccTypeEnum, ccTypeName);
                if (ccTypeEnumValue == null)
                {
                    logger.Error($"StatusEffectHelper: Failed to parse CCType '{ccTypeName}'");
                    return false;
                }

                // AppendAbnormal takes (casterObjectID, abnormalMasterID, duration); the master ID is looked up in AbnormalDict, not taken from the CCType value.
                bool useDirectAddCC = string.Equals(ccTypeName, "Bind", StringComparison.OrdinalIgnoreCase);
                if (useDirectAddCC)
                {
                    logger.Msg("StatusEffectHelper: Using direct AddCC path for Bind");
                    return ApplyCCEffectDirect(vActor, ccTypeName, durationSeconds, casterObjectID, logger);
                }

                // Runs only on the first non-Bind call; later calls return at once because of the
                // flag.
                DumpAllAbnormalCCTypesOnce(logger);
                int? abnormalMasterID = FindAbnormalMasterIDForCCType(ccTypeEnumValue, ccTypeName, logger);
                if (!abnormalMasterID.HasValue)
                {
                    // Fallback: try AddCC path.
                    return ApplyCCEffectDirect(vActor, ccTypeName, durationSeconds, casterObjectID, logger);
                }

                var appendMethod = acu.GetType().GetMethod("AppendAbnormal", BindingFlags.Public | BindingFlags.Instance);
                if (appendMethod == null)
                {
                    logger.Error("StatusEffectHelper: AppendAbnormal method not found");
                    return false;
                }

                // Seconds become whole milliseconds, truncated toward zero: 2.5 s gives 2500,
                // 0.0004 s gives 0. checked makes a value past int.MaxValue (about 2,147,483 s)
                // throw OverflowException, which the outer catch turns into false.
                int durationMs = checked((int)(durationSeconds * 1000f));
                bool result = false;
                try
                {
                    // Argument order must be caster ID, MasterID, duration in ms; reflection gives
                    // no compile-time check of this, and a mismatched signature throws here
                    // instead.
                    result = (bool)appendMethod.Invoke(acu, new object[] { casterObjectID, abnormalMasterID.Value, durationMs });
                }
                catch (Exception invokeEx)
                {
                    logger.Error($"StatusEffectHelper: Exception invoking AppendAbnormal: {invokeEx}");
                    // Reflection wraps exceptions thrown by the target in
                    // TargetInvocationException, so the inner exception carries the real cause.
                    if (invokeEx.InnerException != null)
                        logger.Error($"StatusEffectHelper: Inner exception: {invokeEx.InnerException}");
                    return false;
                }
                if (!result)
                {
                    logger.Error($"StatusEffectHelper: AppendAbnormal returned false for CCType '{ccTypeName}' with abnormalMasterID {abnormalMasterID.Value}");
                    return false;
                }

                logger.Msg($"StatusEffectHelper: Applied '{ccTypeName}' via AppendAbnormal with MasterID {abnormalMasterID.Value} for {durationSeconds} seconds. Visual effects will sync via network.");
                return result;
            }
            catch (Exception e)
            {
                logger.Error($"StatusEffectHelper.ApplyCCEffect error for '{ccTypeName}': {e}");
                logger.Error("StatusEffectHelper stack trace: " + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Direct application method that creates AbnormalCCInputArgs manually.
        /// This bypasses AppendAbnormal and applies the effect via AddCC.
        /// </summary>
        private static bool ApplyCCEffectDirect(VActor vActor, string ccTypeName, float durationSeconds, int casterObjectID, BepInEx.Logging.ManualLogSource logger)
        {
            try
            {
                var acu = vActor.AbnormalControlUnit;
                if (acu == null)
                {
                    logger.Error("StatusEffectHelper: AbnormalController is null");
                    return false;
                }

                var ccTypeEnum = Type.GetType("Bifrost.ConstEnum.CCType, Assembly-CSharp");
                if (ccTypeEnum == null)
                {
                    logger.Error("StatusEffectHelper: CCType enum not found");
                    return false;
                }

                var ccTypeEnumValue = Enum.Parse(ccTypeEnum, ccTypeName);
                if (ccTypeEnumValue == null)
                {
                    logger.Error($"StatusEffectHelper: Failed to parse CCType '{ccTypeName}'");
                    return false;
                }

                var getNewAbnormalSyncIDMethod = acu.GetType().GetMethod("GetNewAbnormalSyncID", BindingFlags.Public | BindingFlags.Instance);
                if (getNewAbnormalSyncIDMethod == null)
                {
                    logger.Error("StatusEffectHelper: GetNewAbnormalSyncID method not found");
                    return false;
                }

                // A fresh sync ID is requested for every call, so two direct applications never
                // share one input record.
                long syncID = (long)getNewAbnormalSyncIDMethod.Invoke(acu, null);

                var ccInputArgsType = Type.GetType("AbnormalCCInputArgs, Assembly-CSharp");
                if (ccInputArgsType == null)
                {
                    logger.Error("StatusEffectHelper: AbnormalCCInputArgs type not found");
                    return false;
                }

                var inputArgs = Activator.CreateInstance(ccInputArgsType);
                var syncIDField = ccInputArgsType.GetField("SyncID", BindingFlags.Public | BindingFlags.Instance);
                var ccTypeField = ccInputArgsType.GetField("CCType", BindingFlags.Public | BindingFlags.Instance);
                var casterObjectIDField = ccInputArgsType.GetField("CasterObjectID", BindingFlags.Public | BindingFlags.Instance);
                var dispelableField = ccInputArgsType.GetField("Dispelable", BindingFlags.Public | BindingFlags.Instance);
                var durationField = ccInputArgsType.GetField("Duration", BindingFlags.Public | BindingFlags.Instance);
                var currentPosField = ccInputArgsType.GetField("CurrentPos", BindingFlags.Public | BindingFlags.Instance);

                if (syncIDField != null) syncIDField.SetValue(inputArgs, syncID);
                if (ccTypeField != null) ccTypeField.SetValue(inputArgs, ccTypeEnumValue);
                if (casterObjectIDField != null) casterObjectIDField.SetValue(inputArgs, casterObjectID);
                if (dispelableField != null) dispelableField.SetValue(inputArgs, true);
                // Same seconds-to-milliseconds conversion as the AppendAbnormal path, but as long,
                // so the overflow limit is far higher than there.
                if (durationField != null) durationField.SetValue(inputArgs, checked((long)(durationSeconds * 1000f)));
                if (currentPosField != null)
                {
                    // Clone is used so the input args keep their own position value rather than a
                    // reference the actor may go on changing.
                    var pos = vActor.Position.Clone();
                    currentPosField.SetValue(inputArgs, pos);
                }

                // Lookup is pinned to the one-argument overload taking AbnormalCCInputArgs so
                // other AddCC overloads are not picked up.
                var addCCMethod = acu.GetType().GetMethod("AddCC", BindingFlags.Public | BindingFlags.Instance, null, new[] { ccInputArgsType }, null);
                if (addCCMethod == null)
                {
                    logger.Error("StatusEffectHelper: AddCC method not found");
                    return false;
                }

                return (bool)addCCMethod.Invoke(acu, new[] { inputArgs });
            }
            catch (Exception e)
            {
                logger.Error($"StatusEffectHelper.ApplyCCEffectDirect error: {e}");
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever DispelCC was found and invoked, whether or not the actor had that
        /// effect; false covers a missing actor, unit, enum or method, or an exception.
        /// </summary>
        public static bool DispelCCEffect(VActor vActor, string ccTypeName, BepInEx.Logging.ManualLogSource logger)
        {
            try
            {
                if (vActor == null || vActor.AbnormalControlUnit == null)
                    return false;

                var ccTypeEnum = Type.GetType("Bifrost.ConstEnum.CCType, Assembly-CSharp");
                if (ccTypeEnum == null)
                    return false;

                var ccTypeEnumValue = Enum.Parse(ccTypeEnum, ccTypeName);
                if (ccTypeEnumValue == null)
                    return false;

                // The parameter type is resolved by name a second time; it matches ccTypeEnum
                // above.
                var dispelMethod = vActor.AbnormalControlUnit.GetType().GetMethod("DispelCC", BindingFlags.Public | BindingFlags.Instance, null, new[] { Type.GetType("Bifrost.ConstEnum.CCType, Assembly-CSharp") }, null);
                if (dispelMethod != null)
                {
                    dispelMethod.Invoke(vActor.AbnormalControlUnit, new[] { ccTypeEnumValue });
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                logger.Error($"StatusEffectHelper.DispelCCEffect error for '{ccTypeName}': {e}");
                return false;
            }
        }
    }
}
