/*
 * Hangs a pumpkin face on each character's spine mesh once it is set up, and writes the seen-face
 * tally whenever the game saves to file. The face comes from the run seed and a hash of the
 * character's name, so a name keeps its face within a run; the codex and doctor's office screens
 * get none.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ShinyShoe;
using UnityEngine;

namespace SpookyUnits.Plugin.patches;

[HarmonyPatch(typeof(CharacterUIMeshSpine), nameof(CharacterUIMeshSpine.Setup))]
public static class Mod_CharacterUI_Setup
{
    /// <summary>
    /// Matched against the trimmed name; these characters get a face that is destroyed rather than
    /// attached.
    /// </summary>
    private static readonly List<string> CharactersThatDontDisplayWell = new List<string>
    {
        "Character_HornbreakerPrince_ClassSelect",
        "Character_ShardtailQueen_ClassSelect",
        "Character_TheSentient_ClassSelect",
        "Character_RootsOfWyldenten_ClassSelect",
        "Character_AcksoLotal_ClassSelect",
        "Character_SolgardTheMartyr_ClassSelect",
        "Character_Penumbra_ClassSelect",
        "Character_ShadowPrimordium_ClassSelect",
        "Character_RfrFlicker_ClassSelect",
        "Character_LilFade_ClassSelect",
        "Character_SpineChief_ClassSelect",
        "Character_Echowright_ClassSelect",
    };
    
    private static readonly MethodInfo CreateBoneFollower_Function = AccessTools.Method(typeof(CharacterUIMeshSpine), "CreateBoneFollower");

    private static void Postfix(CharacterUIMeshSpine __instance, string debugName, float facingDir)
    {
        if (__instance.name == "RedCrown") return;
        // Cuts from " [" onward, so "Name [x]" becomes "Name"; without it the whole string is
        // kept.
        int end = debugName.IndexOf(" [");
        end = end == -1 ? debugName.Length : end;
        string characterName = debugName.Substring(0, end);
        ScreenManager screenManager = AllGameManagers.Instance.GetScreenManager();
        int seed;
        bool renderingCharacterSelect = false;
        if (!screenManager.GetScreenActive(ScreenName.Codex) && !screenManager.GetScreenActive(ScreenName.DoctorsOffice)) {
            seed = AllGameManagers.Instance.GetSaveManager().GetStartingConditions().Seed;
        } else {
            return;
        }
        // Character select may have no run seed yet, so 0 falls back to the startup time seed;
        // faces there face -1 and are not counted.
        if (screenManager.GetScreenActive(ScreenName.CharacterSelect)) {
            seed = seed == 0 ? Plugin.Seed : seed;
            facingDir = -1f;
            renderingCharacterSelect = true;
        } else if (screenManager.GetScreenActive(ScreenName.ClassSelect)) {
            facingDir = -1f;
        }

        int hash = RandomManager.GetMurmurHash(characterName);
        GameObject? faceGameObject = Plugin.GetOverlayImage((uint)seed, (uint)hash);
        if (faceGameObject == null) return;

        // The renderer's object keeps the pumpkin's name in copies, so that name becomes the tally
        // key.
        SpriteRenderer spriteRenderer = faceGameObject.GetComponentInChildren<SpriteRenderer>();
        spriteRenderer.sortingLayerID = SortingLayersExtensions.LayerID(__instance.GetSortingLayer());

        if (!renderingCharacterSelect) {
            // The CharacterState is expected three parents above the mesh.
            var character = __instance.transform.parent.parent.parent.GetComponent<CharacterState>();
            Plugin.LogPumpkin(spriteRenderer.name, character);
        }

        AttachToBone(__instance, characterName, faceGameObject.transform, VfxAtLoc.Location.Body);

        // Mirrors only the face child by facingDir, so -1 flips it horizontally.
        Transform child = faceGameObject.transform.GetChild(0);
        Vector3 localScale = child.localScale;
        child.localScale = new Vector3(facingDir * localScale.x, localScale.y, localScale.z);
    }

    public static void AttachToBone(CharacterUIMeshSpine mesh, string name, Transform transform, VfxAtLoc.Location location)
    {
        // Faces on these units are still created, but destroyed instead of attached to a bone.
        if (!CharactersThatDontDisplayWell.Contains(name))
            mesh.AttachToBone(transform, location);
        else
            GameObject.Destroy(transform.gameObject);
    }
}

[HarmonyPatch(typeof(SaveManager), nameof(SaveManager.Save))]
public class SaveManager_Save_Patch {
    /// <summary>
    /// Writes the tally only on real saves to file, skipping preview, replay-only and undo saves.
    /// </summary>
    public static void Prefix(SaveManager __instance, bool writeToFile, bool saveReplayOnly) {
        if (__instance.PreviewMode || saveReplayOnly) return;
        if (__instance.IsInUndoMode) return;
        if (writeToFile)
            Plugin.WriteSaveData();
    }
}
